using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ReceivedKeyProcessorApp.Domain.Entities;

/// <summary>
/// A stored SOI edition; Data is the compressed SOI image.
/// </summary>
[Table("SoiEdition")]
public class SoiEditionEntity
{
    [Key]
    public int SoiEditionId { get; set; }

    [Column("Name")]
    [MaxLength(32)]
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// The edition text is limited to two characters.
    /// </summary>
    [Column("Edition")]
    [MaxLength(2)]
    public string Edition { get; set; } = string.Empty;

    [Column("Classification")]
    public int Classification { get; set; }

    [Column("TpStart")]
    public int TpStart { get; set; }

    [Column("TpEnd")]
    public int TpEnd { get; set; }

    /// <summary>
    /// Starts as an empty array, not null, so a new row always has image bytes to read.
    /// </summary>
    [Column("Data")]
    public byte[] Data { get; set; } = Array.Empty<byte>();

    /// <summary>
    /// Both times default to UTC at construction. A loaded row gets its stored values set over
    /// these.
    /// </summary>
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
    public DateTime UpdatedAt { get; set; } = DateTime.UtcNow;
}
