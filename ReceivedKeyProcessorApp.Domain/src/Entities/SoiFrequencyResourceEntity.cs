using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ReceivedKeyProcessorApp.Domain.Entities;

/// <summary>
/// A named frequency resource: its channels as JSON and the text they were parsed from.
/// </summary>
[Table("SoiFrequencyResource")]
public class SoiFrequencyResourceEntity
{
    [Key]
    public int FrequencyResourceId { get; set; }

    [MaxLength(32)]
    public string Name { get; set; } = string.Empty;

    public int ChannelCount { get; set; }

    public string ChannelsJson { get; set; } = string.Empty;

    [MaxLength(65536)]
    public string SourceText { get; set; } = string.Empty;

    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
    public DateTime UpdatedAt { get; set; } = DateTime.UtcNow;
}
