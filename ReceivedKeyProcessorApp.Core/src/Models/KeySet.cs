/*
 * Maps a KeySet XML element onto a KeySet row: the set's EkmsUID, LeUID, name, issue date and
 * transaction number, plus its ShortTitle children. Each KeySet links to a payload through
 * Tier2PayloadId.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Xml.Serialization;

namespace ReceivedKeyProcessorApp.Core.Models
{
    [XmlRoot(ElementName = "KeySet")]
    [Table("KeySet")]
    public class KeySet
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int KeySetId { get; set; }
        [XmlAttribute(AttributeName = "EkmsUID")]
        public long EkmsUID { get; set; }
        [XmlAttribute(AttributeName = "LeUID")]
        public string LeUID { get; set; }
        [XmlAttribute(AttributeName = "KeySetName")]
        public string KeySetName { get; set; }
        [XmlAttribute(AttributeName = "IssueDate")]
        public string IssueDate { get; set; }
        [XmlAttribute(AttributeName = "TRITransactionNumber")]
        public int TRITransactionNumber { get; set; }
        /// <summary>
        /// Starts empty, so a KeySet built in code always has a list to add short titles to.
        /// </summary>
        [XmlElement(ElementName = "ShortTitle")]
        public virtual List<ShortTitle> ShortTitle { get; set; } = new();

        /// <summary>
        /// The navigation named Tier2Payload has the type Tier3Payload, and Tier2PayloadId holds
        /// its key.
        /// </summary>
        public Tier3Payload Tier2Payload { get; set; }

        public int Tier2PayloadId { get; set; }
    }
}
