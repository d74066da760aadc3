/*
 * Declares the caveat lookup entity and its four fixed rows; each caveat lists the editions that
 * carry it.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ReceivedKeyProcessorApp.Domain.Models
{
    [Table("Caveats")]
    public class Caveat
    {
        [Key]
        public int CaveatId { get; set; }
        
        [Required]
        [MaxLength(100)]
        public string Name { get; set; }
        
        [Required]
        [MaxLength(200)]
        public string Description { get; set; }

        // Navigation property
        public virtual ICollection<Edition> Editions { get; set; }

        // Static method for seed data
        public static List<Caveat> GetSeedData()
        {
            // Each id equals the two-bit pattern quoted in its description, so 2 is written 10 and
            // 3 is 11, and ids 0 through 3 cover every two-bit value; a new list is built on each
            // call.
            return new List<Caveat>
            {
                new Caveat { CaveatId = 0, Name = "N/A - Backward Compatibility", Description = "N/A - Backward Compatibility (bits: 00)" },
                new Caveat { CaveatId = 1, Name = "CRYPTO", Description = "CRYPTO (bits: 01)" },
                new Caveat { CaveatId = 2, Name = "NON-CRYPTO", Description = "NON-CRYPTO (bits: 10)" },
                new Caveat { CaveatId = 3, Name = "RESERVED", Description = "RESERVED (bits: 11)" }
            };
        }
    }
}
