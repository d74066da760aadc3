/*
 * Models a Key, stored in the Key table: its ShortTitle elements, its issue date and its tracking
 * numbers. EmptyCopy produces a twin that keeps every scalar field but empties the short-title
 * list.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Xml.Serialization;

namespace ReceivedKeyProcessorApp.Core.Models
{
    [XmlRoot(ElementName = "Key")]
    [Table("Key")]
    public class Key
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int KeyId { get; set; }
        [XmlElement(ElementName = "ShortTitle")]
        public List<ShortTitle> ShortTitle { get; set; }

        [XmlAttribute(AttributeName = "IssueDate")]
        public string IssueDate { get; set; }
        /// <summary>
        /// These four columns carry no XmlAttribute; the nullable ones stay null when no value is
        /// given, instead of defaulting to zero.
        /// </summary>
        [Column("EkmsUID")]
        public long? EkmsUID { get; set; }
        [Column("ReceivingEKMSUID")]
        public long? ReceivingEKMSUID { get; set; }
        [Column("TRITransactionNumber")]
        public int? TRITransactionNumber { get; set; }
        [Column("KeySetName")]
        public string KeySetName { get; set; }
        /// <summary>
        /// Returns a new Key with the same KeyId and every scalar value, but with a fresh empty
        /// ShortTitle list, so titles added to the copy leave the source's list untouched.
        /// </summary>
        public Key EmptyCopy()
        {
            Key receivedKey = new()
            {
                KeyId = KeyId,
                IssueDate = IssueDate,
                ShortTitle = new(),
                EkmsUID = EkmsUID,
                ReceivingEKMSUID = ReceivingEKMSUID,
                TRITransactionNumber = TRITransactionNumber,
                KeySetName = KeySetName
            };
            return receivedKey;
        }
    }
}
