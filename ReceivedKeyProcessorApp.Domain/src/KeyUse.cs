/*
 * Declares the key use lookup entity and its twelve fixed rows; an edition's integer KeyUse value
 * names a row by KeyUseId through the ForeignKey on KeyUseNavigation.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ReceivedKeyProcessorApp.Domain.Models
{
    [Table("KeyUses")]
    public class KeyUse
    {
        [Key]
        public int KeyUseId { get; set; }
        
        /// <summary>
        /// Name is capped at 50 characters, tighter than the 100 that KeyType allows for a similar
        /// list.
        /// </summary>
        [Required]
        [MaxLength(50)]
        public string Name { get; set; }
        
        [Required]
        [MaxLength(200)]
        public string Description { get; set; }

        // Navigation property
        public virtual ICollection<Edition> Editions { get; set; }

        // Static method for seed data
        public static List<KeyUse> GetSeedData()
        {
            // Ids run 0 to 11 with no gaps, so here list index equals id, unlike in KeyType. EFK
            // and EBFK appear only in this table, AEK has id 11 here but 22 in KeyType, and 8 is
            // spelled "TrKEK" rather than KeyType's "TRKEK".
            return new List<KeyUse>
            {
                new KeyUse { KeyUseId = 0, Name = "NA", Description = "Not Applicable" },
                new KeyUse { KeyUseId = 1, Name = "FFK", Description = "Firefly Key" },
                new KeyUse { KeyUseId = 2, Name = "KEK", Description = "Key Encryption Key" },
                new KeyUse { KeyUseId = 3, Name = "KPK", Description = "Key Protection Key" },
                new KeyUse { KeyUseId = 4, Name = "MSK", Description = "Master Session Key" },
                new KeyUse { KeyUseId = 5, Name = "QKEK", Description = "Quarterly Key Encryption Key" },
                new KeyUse { KeyUseId = 6, Name = "TEK", Description = "Traffic Encryption Key" },
                new KeyUse { KeyUseId = 7, Name = "TSK", Description = "Transmission Security Key" },
                new KeyUse { KeyUseId = 8, Name = "TrKEK", Description = "Transient Key Encryption Key" },
                new KeyUse { KeyUseId = 9, Name = "EFK", Description = "Emergency Firefly Key" },
                new KeyUse { KeyUseId = 10, Name = "EBFK", Description = "Emergency Backup Firefly Key" },
                new KeyUse { KeyUseId = 11, Name = "AEK", Description = "Authentication Encryption Key" }
            };
        }
    }
}
