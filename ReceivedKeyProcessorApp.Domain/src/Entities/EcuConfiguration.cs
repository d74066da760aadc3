using System.ComponentModel.DataAnnotations.Schema;

namespace ReceivedKeyProcessorApp.Domain.Entities;

/// <summary>
/// A saved, named set of location assignments for one equipment type (ConfigJson).
/// </summary>
[Table("EcuConfiguration")]
public class EcuConfiguration
{
    public int ConfigurationId { get; set; }

    [Column("Name")]
    public string Name { get; set; } = string.Empty;

    [Column("EquipmentType")]
    public string EquipmentType { get; set; } = string.Empty;

    [Column("ConfigJson")]
    public string ConfigJson { get; set; } = string.Empty;

    public DateTime CreatedAt { get; set; }
    public DateTime UpdatedAt { get; set; }
}
