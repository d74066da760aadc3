using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;
using System.Xml.Serialization;

namespace ReceivedKeyProcessorApp.Domain.Models;

/// <summary>
/// A Tier3 payload message.
/// </summary>
[XmlRoot(ElementName = "Tier3Payload")]
[Table("Tier3Payload")]
public class Tier3Payload
{
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    public int Tier3PayloadId { get; set; }

    public int? KeyId { get; set; }

    /// <summary>
    /// The version of the Tier3 payload file/format
    /// </summary>
    [XmlAttribute(AttributeName = "version")]
    public double Version { get; set; }

    /// <summary>
    /// Timestamp of when the Tier3 payload was created
    /// </summary>
    [XmlAttribute(AttributeName = "timestamp")]
    public string? Timestamp { get; set; }

    /// <summary>
    /// Origin of the Tier3 payload
    /// </summary>
    [XmlAttribute(AttributeName = "origin")]
    public string? Origin { get; set; }

    /// <summary>
    /// Destination of the Tier3 payload
    /// </summary>
    [XmlAttribute(AttributeName = "destination")]
    public string? Destination { get; set; }

    [Column("PayloadName")]
    [XmlAttribute(AttributeName = "PayloadName")]
    public string? PayloadName { get; set; }

    [Column("PayloadData")]
    [XmlAttribute(AttributeName = "PayloadData")]
    public string? PayloadData { get; set; }

    [Column("PayloadType")]
    [XmlAttribute("PayloadType")]
    public int PayloadType { get; set; }

    /// <summary>
    /// Has no XML attribute mapping, as does CreatedDate, so both serialize as child elements.
    /// </summary>
    [Column("PayloadFormat")]
    public int PayloadFormat { get; set; }

    [Column("CreatedDate")]
    public string? CreatedDate { get; set; }

    /// <summary>
    /// This message's Key element
    /// </summary>
    [XmlElement(ElementName = "Key")] 
    public Key? Key { get; set; } = new();

    /// <summary>
    /// Child BenignFill messages
    /// </summary>
    [XmlElement(ElementName = "BenignFillMessage")] 
    public virtual List<BenignFillMessage>? BenignFillMessage { get; set; } = [];

    /// <summary>
    /// Returns a copy of the Tier3Payload without its sub lists
    /// </summary>
    /// <returns>a copy of the Tier3Payload without its sub lists</returns>
    public Tier3Payload EmptyCopy()
    {
        // Keeps Tier3PayloadId and KeyId, so the copy has the same key as the original. EF Core
        // refuses to track both instances in one context. BenignFillMessage takes its
        // initializer's empty list, not null. Key is never null on the copy: a missing Key becomes
        // a new one.
        return new Tier3Payload()
        {
            Version = Version,
            Timestamp = Timestamp,
            Origin = Origin,
            Destination = Destination,
            Tier3PayloadId = Tier3PayloadId,
            PayloadName = PayloadName,
            PayloadData = PayloadData,
            PayloadType = PayloadType,
            PayloadFormat = PayloadFormat,
            CreatedDate = CreatedDate,
            KeyId = KeyId,
            Key = Key?.EmptyCopy() ?? new Key(),
        };
    }
}
