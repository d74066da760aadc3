using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ReceivedKeyProcessorApp.Domain.Models;

/// <summary>
/// Represents the material types of short titles
/// </summary>
[Table("MaterialTypes")]
public class MaterialType
{
    [Key]
    public int MaterialTypeId { get; set; }

    /// <summary>
    /// Name is unique through IX_MaterialTypes_Name in the migration, so two types with the same
    /// name cannot both be stored.
    /// </summary>
    [Required]
    [MaxLength(50)]
    public string Name { get; set; } = null!;

    [Required]
    [MaxLength(200)]
    public string Description { get; set; } = null!;

    // Navigation properties
    public virtual ICollection<ShortTitle> ShortTitles { get; set; } = new List<ShortTitle>();

    /// <summary>
    /// Returns all material types with their values
    /// </summary>
    public static List<MaterialType> GetSeedData()
    {
        // These ids and texts match the MaterialTypes rows the migration inserts.
        // ShortTitle.MaterialType stores these ids, so a change here must be made in both places.
        return new List<MaterialType>
        {
            new() { MaterialTypeId = 0, Name = "Aid", Description = "Educational aid materials" },
            new() { MaterialTypeId = 1, Name = "Equipment", Description = "Equipment and hardware materials" },
            new() { MaterialTypeId = 2, Name = "Modern", Description = "Modern educational materials" },
            new() { MaterialTypeId = 3, Name = "Traditional", Description = "Traditional educational materials" }
        };
    }
}
