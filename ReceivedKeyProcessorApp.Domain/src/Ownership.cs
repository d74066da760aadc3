/*
 * Defines the Ownerships lookup table that editions reference, and supplies its fixed rows.
 * GetSeedData builds five rows whose ids are taken from the OwnershipType enum, so each row's key
 * stays tied to the enum value the code uses for it.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ReceivedKeyProcessorApp.Domain.Models;

/// <summary>
/// Represents ownership types for editions
/// </summary>
[Table("Ownerships")]
public class Ownership
{
    [Key]
    public int OwnershipId { get; set; }

    [Required]
    [MaxLength(50)]
    public string Name { get; set; } = null!;

    [Required]
    [MaxLength(200)]
    public string Description { get; set; } = null!;

    // Navigation properties
    public virtual ICollection<Edition>? Editions { get; set; } = null!;

    /// <summary>
    /// Returns all ownership types with their values
    /// </summary>
    /// <returns>List of all ownership types</returns>
    public static List<Ownership> GetSeedData()
    {
        // Builds a new list on every call; each Name must stay within 50 characters and each
        // Description within 200 to meet the MaxLength limits.
        return new List<Ownership>
        {
            new() { OwnershipId = (int)OwnershipType.NA, Name = "NA", Description = "Not Applicable" },
            new() { OwnershipId = (int)OwnershipType.NATO, Name = "NATO", Description = "NATO owned" },
            new() { OwnershipId = (int)OwnershipType.NATO_REL, Name = "NATO REL", Description = "NATO Releasable" },
            new() { OwnershipId = (int)OwnershipType.COSMIC, Name = "COSMIC", Description = "COSMIC owned" },
            new() { OwnershipId = (int)OwnershipType.COSMIC_REL, Name = "COSMIC REL", Description = "COSMIC Releasable" }
        };
    }
}
