/*
 * Models a received key as an Entity Framework row and an XML element, holding scalar tracking
 * fields plus the short titles linked to it.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Xml.Serialization;

namespace ReceivedKeyProcessorApp.Domain.Models
{
    [XmlRoot(ElementName = "Key")]
    [Table("Key")]
    public class Key
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int KeyId { get; set; }

        [XmlAttribute(AttributeName = "IssueDate")]
        public string IssueDate { get; set; }

        [Column("EkmsUID")]
        public long? EkmsUID { get; set; }

        [Column("ReceivingEKMSUID")]
        public long? ReceivingEKMSUID { get; set; }

        [Column("TRITransactionNumber")]
        public int? TRITransactionNumber { get; set; }

        [Column("KeySetName")]
        public string? KeySetName { get; set; }

        /// <summary>
        /// Copies every scalar field, KeyId included, but gives the copy its own empty ShortTitle
        /// list, so short titles can be added to it without touching the original's list.
        /// </summary>
        public Key EmptyCopy()
        {
            return new Key
            {
                KeyId = KeyId,
                IssueDate = IssueDate,
                ShortTitle = new List<ShortTitle>(),
                EkmsUID = EkmsUID,
                ReceivingEKMSUID = ReceivingEKMSUID,
                TRITransactionNumber = TRITransactionNumber,
                KeySetName = KeySetName
            };
        }

        /// <summary>
        /// InverseProperty pairs this list with the Key navigation on ShortTitle, so EF treats both
        /// sides as one relationship.
        /// </summary>
        [InverseProperty("Key")]
        public List<ShortTitle> ShortTitle { get; set; } = new List<ShortTitle>();
    }
}
