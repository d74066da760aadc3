/*
 * Maps a BenignFillMessage XML element onto a row of the BenignFillMessage table, so one object
 * can be read by XmlSerializer and stored through the Table and Key annotations. Each XML
 * attribute fills the property of the same or nearly the same name, and each row belongs to one
 * Tier3Payload through Tier3PayloadId.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Xml.Serialization;

namespace ReceivedKeyProcessorApp.Core.Models
{
    [XmlRoot(ElementName = "BenignFillMessage")]
    [Table("BenignFillMessage")]
    public class BenignFillMessage
    {
        /// <summary>
        /// Database-generated identity, assigned on insert; it has no XmlAttribute, so
        /// XmlSerializer treats it as a child element rather than an attribute.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int BenignFillMessageId { get; set; }
        [XmlAttribute(AttributeName = "UID")]
        public int UID { get; set; }
        [XmlAttribute(AttributeName = "MessageType")]
        public int MessageType { get; set; }
        [XmlAttribute(AttributeName = "TextID")]
        public string TextID { get; set; }
        [XmlAttribute(AttributeName = "LMDKPID")]
        public string LMDKPID { get; set; }
        [XmlAttribute(AttributeName = "DisplayKMID")]
        public string DisplayKMID { get; set; }
        [XmlAttribute(AttributeName = "KMIDSize")]
        public int KMIDSize { get; set; }
        [XmlAttribute(AttributeName = "KMID")]
        public string KMID { get; set; }
        /// <summary>
        /// The XML attribute name contains a hyphen, which a C# identifier cannot hold, so the
        /// property and the column drop it.
        /// </summary>
        [Column("KMIDContentEncoding")]
        [XmlAttribute(AttributeName = "KMIDContent-Encoding")]
        public string KMIDContentEncoding { get; set; }
        [XmlAttribute(AttributeName = "UniversalID")]
        public string UniversalID { get; set; }
        [XmlAttribute(AttributeName = "TransactionNumber")]
        public string TransactionNumber { get; set; }
        [XmlAttribute(AttributeName = "PDUSize")]
        public int PDUSize { get; set; }
        [XmlAttribute(AttributeName = "DataSize")]
        public int DataSize { get; set; }
        [XmlAttribute(AttributeName = "Data")]
        public string Data { get; set; }
        [Column("ContentEncoding")]
        [XmlAttribute(AttributeName = "Content-Encoding")]
        public string ContentEncoding { get; set; }

        /// <summary>
        /// Navigation to the owning payload; Tier3PayloadId holds that payload's key.
        /// </summary>
        public Tier3Payload Tier3Payload { get; set; }

        public int Tier3PayloadId { get; set; }
    }
}
