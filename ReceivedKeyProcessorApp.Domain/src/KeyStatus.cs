/*
 * Declares the key status lookup entity with two fixed rows, FILLED and ISSUED, each listing the
 * segments in that status.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ReceivedKeyProcessorApp.Domain.Models
{
    [Table("KeyStatuses")]
    public class KeyStatus
    {
        [Key]
        public int KeyStatusId { get; set; }

        /// <summary>
        /// Name is capped at 50 characters here, half the limit that most of the other lookup
        /// tables use.
        /// </summary>
        [Required]
        [MaxLength(50)]
        public string Name { get; set; }

        [Required]
        [MaxLength(200)]
        public string Description { get; set; }

        // Navigation property
        public virtual ICollection<Segment> Segments { get; set; }

        // Static method for seed data
        public static List<KeyStatus> GetSeedData()
        {
            // Ids are 0 for FILLED and 1 for ISSUED; a new list is returned on each call.
            return new List<KeyStatus>
            {
                new KeyStatus { KeyStatusId = 0, Name = "FILLED", Description = "Key is filled and ready for use" },
                new KeyStatus { KeyStatusId = 1, Name = "ISSUED", Description = "Key has been issued to user" }
            };
        }
    }
}
