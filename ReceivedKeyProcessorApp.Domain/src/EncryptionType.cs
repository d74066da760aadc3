/*
 * Declares the encryption type lookup entity and its four fixed rows, each listing the segments
 * that use it.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ReceivedKeyProcessorApp.Domain.Models
{
    [Table("EncryptionTypes")]
    public class EncryptionType
    {
        [Key]
        public int EncryptionTypeId { get; set; }

        [Required]
        [MaxLength(100)]
        public string Name { get; set; }

        [Required]
        [MaxLength(200)]
        public string Description { get; set; }

        // Navigation property
        public virtual ICollection<Segment> Segments { get; set; }

        // Static method for seed data
        public static List<EncryptionType> GetSeedData()
        {
            // Unlike the other lookup tables here, ids start at 1, so an id of 0, the default for
            // an int, matches no seeded row; a new list is built on each call.
            return new List<EncryptionType>
            {
                new EncryptionType { EncryptionTypeId = 1, Name = "UNENCRYPTED", Description = "UNENCRYPTED (RED KEY)" },
                new EncryptionType { EncryptionTypeId = 2, Name = "DTD_TRKEK", Description = "DTD TRKEK" },
                new EncryptionType { EncryptionTypeId = 3, Name = "ECU_TRKEK", Description = "ECU TRKEK" },
                new EncryptionType { EncryptionTypeId = 4, Name = "ECU_KEK", Description = "ECU KEK" }
            };
        }
    }
}
