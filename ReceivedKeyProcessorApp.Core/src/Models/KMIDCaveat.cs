/*
 * Stores one caveat string for a KMID, read from a KMIDCaveat XML element; KMIDId ties each row to
 * its parent KMID, whose KMIDCaveats list holds it.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Xml.Serialization;

namespace ReceivedKeyProcessorApp.Core.Models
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
