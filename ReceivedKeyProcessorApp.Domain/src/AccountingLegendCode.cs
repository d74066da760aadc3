/*
 * Declares the accounting legend code lookup table as an Entity Framework entity and supplies its
 * fixed rows; an edition refers to a row through its integer ALC value.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Xml.Serialization;

namespace ReceivedKeyProcessorApp.Domain.Models
{
    [Table("AccountingLegendCodes")]
    public class AccountingLegendCode
    {
        /// <summary>
        /// Seeded ids are set explicitly and skip values: 0, 1, 2, 4, 6 and 7 exist, while 3 and 5
        /// have no row.
        /// </summary>
        [Key]
        public int AccountingLegendCodeId { get; set; }

        [Required]
        [MaxLength(100)]
        public string Name { get; set; }

        [Required]
        [MaxLength(200)]
        public string Description { get; set; }

        // Navigation property
        public virtual ICollection<Edition> Editions { get; set; }

        // Static method for seed data
        public static List<AccountingLegendCode> GetSeedData()
        {
            // Builds a new list on every call, so a caller may change it freely; look rows up by
            // id, not by position, since ALC 4 sits at list index 3.
            return new List<AccountingLegendCode>
            {
                new AccountingLegendCode { AccountingLegendCodeId = 0, Name = "NA", Description = "Not Applicable" },
                new AccountingLegendCode { AccountingLegendCodeId = 1, Name = "ALC 1", Description = "Accounting Legend Code 1" },
                new AccountingLegendCode { AccountingLegendCodeId = 2, Name = "ALC 2", Description = "Accounting Legend Code 2" },
                new AccountingLegendCode { AccountingLegendCodeId = 4, Name = "ALC 4", Description = "Accounting Legend Code 4" },
                new AccountingLegendCode { AccountingLegendCodeId = 6, Name = "ALC 6", Description = "Accounting Legend Code 6" },
                new AccountingLegendCode { AccountingLegendCodeId = 7, Name = "ALC 7", Description = "Accounting Legend Code 7" },
            };
        }
    }
}
