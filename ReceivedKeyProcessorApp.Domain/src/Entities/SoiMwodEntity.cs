using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ReceivedKeyProcessorApp.Domain.Entities;

/// <summary>
/// One MWOD row (a day of the month) with its segments as JSON and its source text.
/// </summary>
[Table("SoiMwod")]
public class SoiMwodEntity
{
    [Key]
    public int SoiMwodId { get; set; }

    [MaxLength(32)]
    public string Name { get; set; } = string.Empty;

    public int DayOfMonth { get; set; }
    public int RowIndex { get; set; }

    public string SegmentsJson { get; set; } = string.Empty;

    [MaxLength(256)]
    public string SourceText { get; set; } = string.Empty;

    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
    public DateTime UpdatedAt { get; set; } = DateTime.UtcNow;
}
