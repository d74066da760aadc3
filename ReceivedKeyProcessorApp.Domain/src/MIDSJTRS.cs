/*
 * Maps one MIDSJTRS element onto the MIDSJTRS table: XmlSerializer reads every scalar value from
 * an XML attribute, and SegmentId with the Segment reference tie the row to its owning segment.
 * Integer attributes must hold numeric text or deserialization fails, and an absent one leaves 0.
 * String values such as KeyEffStartTime are kept unparsed.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;
using System.Xml.Serialization;

namespace ReceivedKeyProcessorApp.Domain.Models
{
    [XmlRoot(ElementName = "MIDSJTRS")]
    [Table("MIDSJTRS")]
    public class MIDSJTRS
    {
        /// <summary>
        /// Database identity key; it carries no XmlAttribute, so XmlSerializer handles it as a
        /// child element and leaves it 0 when the XML has none.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int MIDSJTRSID { get; set; }

        [XmlAttribute(AttributeName = "UID")]
        public int UID { get; set; }

        /// <summary>
        /// Kept as a string while UID is an int, so the attribute's text is stored as it arrives,
        /// with no numeric parsing.
        /// </summary>
        [XmlAttribute(AttributeName = "SegmentUID")]
        public string SegmentUID { get; set; }

        [XmlAttribute(AttributeName = "AssignedEqUID")]
        public int AssignedEqUID { get; set; }

        [XmlAttribute(AttributeName = "AssignedLocationName")]
        public string AssignedLocationName { get; set; }

        [XmlAttribute(AttributeName = "KeyFunction")]
        public int KeyFunction { get; set; }

        [XmlAttribute(AttributeName = "MidsJtrsClassification")]
        public int MidsJtrsClassification { get; set; }

        [XmlAttribute(AttributeName = "Compartment")]
        public int Compartment { get; set; }

        [XmlAttribute(AttributeName = "CISAffCryptoDevice")]
        public int CISAffCryptoDevice { get; set; }

        [XmlAttribute(AttributeName = "CISAffAlgorithm")]
        public int CISAffAlgorithm { get; set; }

        [XmlAttribute(AttributeName = "WaveformAff")]
        public int WaveformAff { get; set; }

        [XmlAttribute(AttributeName = "KeySlot")]
        public string KeySlot { get; set; }

        [XmlAttribute(AttributeName = "UpdateMethod")]
        public int UpdateMethod { get; set; }

        [XmlAttribute(AttributeName = "UpdateRule")]
        public int UpdateRule { get; set; }

        [XmlAttribute(AttributeName = "SourceTagDataFormat")]
        public int SourceTagDataFormat { get; set; }

        [XmlAttribute(AttributeName = "ECUKEKID")]
        public string ECUKEKID { get; set; }

        [XmlAttribute(AttributeName = "KeyEffStartTimeRule")]
        public int KeyEffStartTimeRule { get; set; }

        /// <summary>
        /// Held as raw text whose format is not checked here, unlike KeyEffCryptoPeriod, which must
        /// parse as an integer.
        /// </summary>
        [XmlAttribute(AttributeName = "KeyEffStartTime")]
        public string KeyEffStartTime { get; set; }

        [XmlAttribute(AttributeName = "KeyEffCryptoPeriod")]
        public int KeyEffCryptoPeriod { get; set; }

        [XmlAttribute(AttributeName = "KeyEffControlMethod")]
        public int KeyEffControlMethod { get; set; }

        [XmlAttribute(AttributeName = "UpdateCount")]
        public int UpdateCount { get; set; }

        [XmlAttribute(AttributeName = "WaveformInstanceID")]
        public string WaveformInstanceID { get; set; }

        public Segment Segment { get; set; }

        public int SegmentId { get; set; }
    }
}
