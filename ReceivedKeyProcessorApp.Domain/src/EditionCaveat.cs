/*
 * Stores one caveat string taken from an XML attribute, linked to its Edition through EditionId,
 * with a key generated by the database.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Xml.Serialization;

namespace ReceivedKeyProcessorApp.Domain.Models;

[XmlRoot(ElementName = "EditionCaveat")]
[Table("EditionCaveat")]
public class EditionCaveat
{
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    public int EditionCaveatId { get; set; }
    [XmlAttribute(AttributeName = "Caveat")]
    public string Caveat { get; set; }
    /// <summary>
    /// Navigation to the owning edition, whose key is held in EditionId.
    /// </summary>
    public Edition Edition { get; set; }
    public int EditionId { get; set; }
}
