using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ReceivedKeyProcessorApp.Domain.Entities;

/// <summary>
/// An EP share group: a TSK and net type shared under one EP id, optionally with a hopset.
/// </summary>
[Table("SoiEpShareGroup")]
public class SoiEpShareGroupEntity
{
    [Key]
    public int EpShareGroupId { get; set; }

    [MaxLength(32)]
    public string Name { get; set; } = string.Empty;

    [MaxLength(16)]
    public string TskName { get; set; } = string.Empty;

    public int EpId { get; set; }
    public int NetType { get; set; }
    public int? HopsetDefinitionId { get; set; }

    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
    public DateTime UpdatedAt { get; set; } = DateTime.UtcNow;
}
