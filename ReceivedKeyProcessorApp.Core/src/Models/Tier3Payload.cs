/*
 * Maps a Tier3 payload to an XML root and a database row. It holds one Key element and a list of
 * BenignFillMessage elements. EmptyCopy produces a copy that carries every scalar field and a copy
 * of the Key but no fill messages.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Xml.Serialization;

namespace ReceivedKeyProcessorApp.Core.Models;

[XmlRoot(ElementName = "Tier3Payload")]
[Table("Tier3Payload")]
public class Tier3Payload
{
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    public int Tier3PayloadId { get; set; }

    [XmlElement(ElementName = "Key")]
    public Key Key { get; set; }

    [XmlAttribute(AttributeName = "version")]
    public double Version { get; set; }

    [XmlAttribute(AttributeName = "timestamp")]
    public string Timestamp { get; set; }

    [XmlAttribute(AttributeName = "origin")]
    public string Origin { get; set; }

    [XmlAttribute(AttributeName = "destination")]
    public string Destination { get; set; }

    [XmlAttribute(AttributeName = "PayloadName")]
    public string PayloadName { get; set; }

    [XmlAttribute(AttributeName = "PayloadData")]
    public string PayloadData { get; set; }

    [XmlAttribute(AttributeName = "PayloadType")]
    public int PayloadType { get; set; }

    [Column("PayloadFormat")]
    public int PayloadFormat { get; set; }
    [Column("CreatedDate")]
    public string CreatedDate { get; set; }
    
    [XmlElement(ElementName = "BenignFillMessage")]
    public virtual List<BenignFillMessage> BenignFillMessage { get; set; } = new List<BenignFillMessage>();

    /// <summary>
    /// Copies every scalar field, including Tier3PayloadId, so the copy keeps the source's key
    /// value. Key goes through its own EmptyCopy and stays null when the source has none, and
    /// BenignFillMessage is left as a fresh empty list.
    /// </summary>
    public Tier3Payload EmptyCopy()
    {
        return new Tier3Payload()
        {
            Version = this.Version,
            Timestamp = this.Timestamp,
            Origin = this.Origin,
            Destination = this.Destination,
            Tier3PayloadId = this.Tier3PayloadId,
            PayloadName = this.PayloadName,
            PayloadData = this.PayloadData,
            PayloadType = this.PayloadType,
            PayloadFormat = this.PayloadFormat,
            CreatedDate = this.CreatedDate,
            Key = this.Key?.EmptyCopy()
        };
    }
}
