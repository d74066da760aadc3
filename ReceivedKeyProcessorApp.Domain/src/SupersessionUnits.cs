/*
 * Defines the SupersessionUnits lookup table that gives editions the unit for their supersession
 * timing, and supplies its fixed rows. GetSeedData creates one row each for days, weeks, months,
 * years and an irregular pattern, taking every id from SupersessionUnitsType so stored keys match
 * the enum values the code uses.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ReceivedKeyProcessorApp.Domain.Models;

/// <summary>
/// Represents supersession time units for edition supersession timing
/// </summary>
[Table("SupersessionUnits")]
public class SupersessionUnits
{
    [Key]
    public int SupersessionUnitsId { get; set; }

    [Required]
    [MaxLength(100)]
    public string Name { get; set; } = null!;

    [Required]
    [MaxLength(200)]
    public string Description { get; set; } = null!;

    // Navigation properties
    public virtual ICollection<Edition>? Editions { get; set; } = null!;

    /// <summary>
    /// Returns all supersession unit types with their values
    /// </summary>
    /// <returns>List of all supersession unit types</returns>
    public static List<SupersessionUnits> GetSeedData()
    {
        // Returns a fresh list on each call; a unit added to SupersessionUnitsType needs a row
        // here, or this seed data will give it no matching table row.
        return new List<SupersessionUnits>
        {
            new() { SupersessionUnitsId = (int)SupersessionUnitsType.Days, Name = "Days", Description = "Supersession duration measured in days" },
            new() { SupersessionUnitsId = (int)SupersessionUnitsType.Weeks, Name = "Weeks", Description = "Supersession duration measured in weeks" },
            new() { SupersessionUnitsId = (int)SupersessionUnitsType.Months, Name = "Months", Description = "Supersession duration measured in months" },
            new() { SupersessionUnitsId = (int)SupersessionUnitsType.Years, Name = "Years", Description = "Supersession duration measured in years" },
            new() { SupersessionUnitsId = (int)SupersessionUnitsType.Irregular, Name = "Irregular", Description = "Supersession duration with irregular pattern" }
        };
    }
}
