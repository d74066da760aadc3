using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ReceivedKeyProcessorApp.Domain.Models;

/// <summary>
/// A Waveform Instance Identifier that mission plan groups and ECU locations refer to.
/// </summary>
[Table("WII")]
public class WII
{
    [Key]
    [Column("WiiId")]
    public int WiiId { get; set; }

    [Required]
    [MaxLength(16)]
    [Column("Value")]
    public string Value { get; set; } = string.Empty;

    [Required]
    [MaxLength(255)]
    [Column("Description")]
    public string Description { get; set; } = string.Empty;

    [Column("IsHardcoded")]
    public bool IsHardcoded { get; set; }
}
