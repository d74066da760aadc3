/*
 * Declares the classification lookup entity and its six fixed rows; an edition's integer
 * Classification value names one of these rows by ClassificationId.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ReceivedKeyProcessorApp.Domain.Models
{
    [Table("Classifications")]
    public class Classification
    {
        [Key]
        public int ClassificationId { get; set; }

        /// <summary>
        /// Name must be present and at most 100 characters long; Description allows up to 200.
        /// </summary>
        [Required]
        [MaxLength(100)]
        public string Name { get; set; }

        [Required]
        [MaxLength(200)]
        public string Description { get; set; }

        // Navigation property
        public virtual ICollection<Edition> Editions { get; set; }

        // Static method for seed data
        public static List<Classification> GetSeedData()
        {
            // Ids run 0 to 5 with no gaps, so an edition Classification outside that range matches
            // no row; 0 is the NA entry, whose description just repeats its name.
            return new List<Classification>
            {
                new Classification { ClassificationId = 0, Name = "NA", Description = "NA" },
                new Classification { ClassificationId = 1, Name = "Unclassified", Description = "Unclassified information" },
                new Classification { ClassificationId = 2, Name = "Confidential", Description = "Confidential information" },
                new Classification { ClassificationId = 3, Name = "Secret", Description = "Secret information" },
                new Classification { ClassificationId = 4, Name = "Top Secret", Description = "Top Secret information" },
                new Classification { ClassificationId = 5, Name = "Restricted", Description = "Restricted information" }
            };
        }
    }
}
