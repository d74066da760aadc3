/*
 * Maps a short title to an XML element and a table row. It holds repeated Edition children, a KMID
 * child, and an optional Key link through the nullable KeyId.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Xml.Serialization;

namespace ReceivedKeyProcessorApp.Domain.Models;

[XmlRoot(ElementName = "ShortTitle")]
[Table("ShortTitle")]
public class ShortTitle
{
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    public int ShortTitleId { get; set; }

    [XmlElement(ElementName = "Edition")]
    public List<Edition> Edition { get; set; }

    [XmlAttribute(AttributeName = "NationalShortTitle")]
    public string NationalShortTitle { get; set; }

    [XmlAttribute(AttributeName = "MaterialType")]
    public int MaterialType { get; set; }

    /// <summary>
    /// Excluded from XML so that only the integer MaterialType attribute is serialized, while this
    /// navigation holds the related object.
    /// </summary>
    [XmlIgnore]
    public virtual MaterialType MaterialTypeNavigation { get; set; }

    [XmlElement(ElementName = "KMID")]
    public virtual KMID KMID { get; set; }
    public Key Key { get; set; }
    public int? KeyId { get; set; }
}
