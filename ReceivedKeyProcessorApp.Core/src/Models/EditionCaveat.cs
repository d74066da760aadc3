/*
 * Stores one caveat string for an Edition, read from an EditionCaveat XML element; EditionId ties
 * each row to its parent Edition, whose EditionCaveats list holds it.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Xml.Serialization;

namespace ReceivedKeyProcessorApp.Core.Models
{
    [XmlRoot(ElementName = "EditionCaveat")]
    [Table("EditionCaveat")]
    public class EditionCaveat
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int EditionCaveatId { get; set; }
        [XmlAttribute(AttributeName = "Caveat")]
        public string Caveat { get; set; }
        public Edition Edition { get; set; }
        public int EditionId { get; set; }
    }
}
