using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ReceivedKeyProcessorApp.Domain.Entities;

/// <summary>
/// One fill location of an ECU instance with its key, KEK, template, WII and decrypt location.
/// KeyJson and KekJson hold EcuKeySelection JSON.
/// </summary>
[Table("EcuLocationAssignment")]
public class EcuLocationAssignment
{
    public int AssignmentId { get; set; }

    [Column("EcuInstanceId")]
    public int EcuInstanceId { get; set; }

    [Column("Location")]
    public string Location { get; set; } = string.Empty;

    [Column("KeyType")]
    public string KeyType { get; set; } = string.Empty;

    [Column("LocationNumber")]
    public int LocationNumber { get; set; }

    [Column("SortOrder")]
    public int SortOrder { get; set; }

    [Column("TemplateId")]
    public int? TemplateId { get; set; }

    [Column("KeyJson")]
    public string? KeyJson { get; set; }

    [Column("KekJson")]
    public string? KekJson { get; set; }

    [Column("WiiOverride")]
    [MaxLength(16)]
    public string? WiiOverride { get; set; }

    [Column("DecryptLocation")]
    public int? DecryptLocation { get; set; }
}
