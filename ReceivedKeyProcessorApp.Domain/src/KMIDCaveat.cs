/*
 * Holds one caveat string for a KMID: XmlSerializer fills it from each KMIDCaveat child element,
 * and KMIDId with the KMID reference link the row back to its parent.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Xml.Serialization;

namespace ReceivedKeyProcessorApp.Domain.Models
{
    [XmlRoot(ElementName = "KMIDCaveat")]
    [Table("KMIDCaveat")]
    public class KMIDCaveat
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int KMIDCaveatId { get; set; }

        [XmlAttribute(AttributeName = "Caveat")]
        public string Caveat { get; set; }

        public KMID KMID { get; set; }

        public int KMIDId { get; set; }
    }
}
