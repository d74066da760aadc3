using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ReceivedKeyProcessorApp.Domain.Entities;

/// <summary>
/// A stored SINCGARS loadset (LST file bytes).
/// </summary>
[Table("SoiLoadset")]
public class SoiLoadsetEntity
{
    [Key]
    public int SoiLoadsetId { get; set; }

    [Column("Name")]
    [MaxLength(32)]
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// The LST file bytes as stored. The array starts empty, not null.
    /// </summary>
    [Column("Data")]
    public byte[] Data { get; set; } = Array.Empty<byte>();

    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
    public DateTime UpdatedAt { get; set; } = DateTime.UtcNow;
}
