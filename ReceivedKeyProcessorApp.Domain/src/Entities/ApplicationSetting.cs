using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ReceivedKeyProcessorApp.Domain.Entities;

/// <summary>
/// A named application setting stored in the database.
/// </summary>
[Table("ApplicationSettings")]
public class ApplicationSetting
{
    /// <summary>
    /// The setting name is the primary key, so each name can be stored only once.
    /// </summary>
    [Key]
    public string SettingKey { get; set; } = string.Empty;

    public string SettingValue { get; set; } = string.Empty;

    public string Description { get; set; } = string.Empty;

    public DateTime CreatedAt { get; set; }

    public DateTime UpdatedAt { get; set; }
}
