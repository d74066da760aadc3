/*
 * Declares the lookup entity for crypto period units and its five fixed rows; the plural class
 * name is also the name of the integer unit field on Edition.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ReceivedKeyProcessorApp.Domain.Models
{
    [Table("CryptoUnits")]
    public class CryptoUnits
    {
        [Key]
        public int CryptoUnitsId { get; set; }

        [Required]
        [MaxLength(100)]
        public string Name { get; set; }

        [Required]
        [MaxLength(200)]
        public string Description { get; set; }

        // Navigation property
        public virtual ICollection<Edition> Editions { get; set; }

        // Static method for seed data
        public static List<CryptoUnits> GetSeedData()
        {
            // Ids 0 to 4 run through days, weeks, months and years, then Irregular, the one unit
            // with no fixed length; each description states what the duration is measured in, and
            // a new list is returned on each call.
            return new List<CryptoUnits>
            {
                new CryptoUnits { CryptoUnitsId = 0, Name = "Days", Description = "Crypto period duration measured in days" },
                new CryptoUnits { CryptoUnitsId = 1, Name = "Weeks", Description = "Crypto period duration measured in weeks" },
                new CryptoUnits { CryptoUnitsId = 2, Name = "Months", Description = "Crypto period duration measured in months" },
                new CryptoUnits { CryptoUnitsId = 3, Name = "Years", Description = "Crypto period duration measured in years" },
                new CryptoUnits { CryptoUnitsId = 4, Name = "Irregular", Description = "Crypto period duration with irregular pattern" }
            };
        }
    }
}
