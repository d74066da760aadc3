using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ReceivedKeyProcessorApp.Domain.Entities;

/// <summary>
/// A generated SINCGARS hopset (its lockout cells) for one net of a frequency resource.
/// </summary>
[Table("SoiHopsetDefinition")]
public class SoiHopsetDefinitionEntity
{
    [Key]
    public int HopsetDefinitionId { get; set; }

    [MaxLength(32)]
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// A plain int with no navigation property here, so the link to the frequency resource is by
    /// value only.
    /// </summary>
    public int FrequencyResourceId { get; set; }
    public int NetId { get; set; }
    public int Generation { get; set; }
    public int TargetDefinition { get; set; }
    public int ActiveCommonCount { get; set; }
    public int LockoutWordCount { get; set; }
    public bool L7Used { get; set; }
    public bool L8Used { get; set; }

    /// <summary>
    /// The lockout cells as raw bytes. The array starts empty, not null.
    /// </summary>
    public byte[] Cells { get; set; } = Array.Empty<byte>();

    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
    public DateTime UpdatedAt { get; set; } = DateTime.UtcNow;
}
