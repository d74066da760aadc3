using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ReceivedKeyProcessorApp.Domain.Entities;

/// <summary>
/// A named ECU of one equipment type; its locations are EcuLocationAssignment rows.
/// </summary>
[Table("EcuInstance")]
public class EcuInstance
{
    public int EcuInstanceId { get; set; }

    [Column("Name")]
    public string Name { get; set; } = string.Empty;

    [Column("EquipmentType")]
    public string EquipmentType { get; set; } = string.Empty;

    [Column("WiiValue")]
    [MaxLength(16)]
    public string WiiValue { get; set; } = string.Empty;

    public DateTime CreatedAt { get; set; }
    public DateTime UpdatedAt { get; set; }
}
