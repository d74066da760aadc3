/*
 * Maps a key set from XML attributes to a table row. Its ShortTitle child elements are held in a
 * list, and Tier2PayloadId links it to a parent payload. The database generates the key rather
 * than reading it from the XML.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Xml.Serialization;

namespace ReceivedKeyProcessorApp.Domain.Models;

[XmlRoot(ElementName = "KeySet")]
[Table("KeySet")]
public class KeySet
{
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    public int KeySetId { get; set; }
    [XmlAttribute(AttributeName = "EkmsUID")]
    public long EkmsUID { get; set; }
    [XmlAttribute(AttributeName = "LeUID")]
    public string LeUID { get; set; }
    [XmlAttribute(AttributeName = "KeySetName")]
    public string KeySetName { get; set; }
    /// <summary>
    /// Kept as raw text, with no date parsing here.
    /// </summary>
    [XmlAttribute(AttributeName = "IssueDate")]
    public string IssueDate { get; set; }
    [XmlAttribute(AttributeName = "TRITransactionNumber")]
    public int TRITransactionNumber { get; set; }

    /// <summary>
    /// Each repeated ShortTitle element fills one list entry, with no wrapper element. The
    /// initializer leaves an empty list when none appear.
    /// </summary>
    [XmlElement(ElementName = "ShortTitle")]
    public virtual List<ShortTitle> ShortTitle { get; set; } = new();
    public Tier3Payload Tier2Payload { get; set; }
    public int Tier2PayloadId { get; set; }
}
