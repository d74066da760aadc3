/*
 * Declares the key type lookup entity and its fixed rows, each listing the segments of that type.
 * It is a separate table from KeyUse, which Edition references, although many names appear in
 * both.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ReceivedKeyProcessorApp.Domain.Models
{
    [Table("KeyTypes")]
    public class KeyType
    {
        /// <summary>
        /// Ids are set explicitly by the seed rows, not taken from their position in the list.
        /// </summary>
        [Key]
        public int KeyTypeId { get; set; }

        /// <summary>
        /// Name allows 100 characters; the longest seeded name, "THORNTON KEK PAPER TAPE", has 23.
        /// </summary>
        [Required]
        [MaxLength(100)]
        public string Name { get; set; }

        /// <summary>
        /// Description allows 200 characters; the longest seeded one has 59.
        /// </summary>
        [Required]
        [MaxLength(200)]
        public string Description { get; set; }

        // Navigation property
        public virtual ICollection<Segment> Segments { get; set; }

        // Static method for seed data
        public static List<KeyType> GetSeedData()
        {
            // Ids run 0 through 22 with no gaps, then jump to 86, 87, 88, 99 and 100, so rows must
            // be found by id and never by list index: KeyTypeId 86 sits at index 23. Some names
            // are spelled differently in KeyUse, for example "FFK (Firefly)" here against "FFK"
            // there and "TRKEK" against "TrKEK", so matching the two tables by name fails for
            // those rows. A new list is built on each call.
            return new List<KeyType>
            {
                new KeyType { KeyTypeId = 0, Name = "N A", Description = "Not Applicable" },
                new KeyType { KeyTypeId = 1, Name = "FFK (Firefly)", Description = "Firefly Key" },
                new KeyType { KeyTypeId = 2, Name = "KEK", Description = "Key Encryption Key" },
                new KeyType { KeyTypeId = 3, Name = "KPK", Description = "Key Protection Key" },
                new KeyType { KeyTypeId = 4, Name = "MSK", Description = "Master Session Key" },
                new KeyType { KeyTypeId = 5, Name = "QKEK", Description = "Quarterly Key Encryption Key" },
                new KeyType { KeyTypeId = 6, Name = "TEK", Description = "Traffic Encryption Key" },
                new KeyType { KeyTypeId = 7, Name = "TSK", Description = "Transmission Security Key" },
                new KeyType { KeyTypeId = 8, Name = "TRKEK", Description = "Transient Key Encryption Key" },
                new KeyType { KeyTypeId = 9, Name = "IKEK", Description = "Initial Key Encryption Key" },
                new KeyType { KeyTypeId = 10, Name = "SEED", Description = "Seed Key" },
                new KeyType { KeyTypeId = 11, Name = "ICOM TSK", Description = "ICOM Transmission Security Key" },
                new KeyType { KeyTypeId = 12, Name = "NON ICOM TSK", Description = "Non-ICOM Transmission Security Key" },
                new KeyType { KeyTypeId = 13, Name = "WOD", Description = "Word of the Day" },
                new KeyType { KeyTypeId = 14, Name = "MWOD", Description = "Monthly Word of the Day" },
                new KeyType { KeyTypeId = 15, Name = "TRAINING WOD", Description = "Training Word of the Day" },
                new KeyType { KeyTypeId = 16, Name = "THORNTON OTAR KEK", Description = "Thornton One-Time Authentication Request Key Encryption Key" },
                new KeyType { KeyTypeId = 17, Name = "THORNTON KEK PAPER TAPE", Description = "Thornton Key Encryption Key Paper Tape" },
                new KeyType { KeyTypeId = 18, Name = "DTD GOE-2 TEK", Description = "DTD GOE-2 Traffic Encryption Key" },
                new KeyType { KeyTypeId = 19, Name = "DTD GOE-2 KEK", Description = "DTD GOE-2 Key Encryption Key" },
                new KeyType { KeyTypeId = 20, Name = "USABLE GOE-2 TEK", Description = "Usable GOE-2 Traffic Encryption Key" },
                new KeyType { KeyTypeId = 21, Name = "USABLE GOE-2 KEK", Description = "Usable GOE-2 Key Encryption Key" },
                new KeyType { KeyTypeId = 22, Name = "AEK", Description = "Authentication Encryption Key" },
                new KeyType { KeyTypeId = 86, Name = "ICOM HOPSET", Description = "ICOM Hopset" },
                new KeyType { KeyTypeId = 87, Name = "NON-ICOM HOPSET", Description = "Non-ICOM Hopset" },
                new KeyType { KeyTypeId = 88, Name = "Lockout", Description = "Lockout Key" },
                new KeyType { KeyTypeId = 99, Name = "CUE-FREQ", Description = "Cue Frequency Key" },
                new KeyType { KeyTypeId = 100, Name = "SC-FREQ", Description = "SC Frequency Key" }
            };
        }
    }
}
