/*
 * Describes one MIDSJTRS entry that is read from XML and also stored as a database row. Most
 * fields map to XML attributes of the same name. MIDSJTRSID is a database-generated identity key.
 * The Segment navigation and SegmentId tie each row to its owning Segment, and that Segment's
 * MIDSJTRS list holds these entries.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Xml.Serialization;

namespace ReceivedKeyProcessorApp.Core.Models;

[XmlRoot(ElementName = "MIDSJTRS")]
[Table("MIDSJTRS")]
public class MIDSJTRS
{
    /// <summary>
    /// Identity key that the database assigns on insert. It has no XML attribute mapping, so
    /// XmlSerializer treats it as a child element and does not read it from the attribute set.
    /// </summary>
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    public int MIDSJTRSID { get; set; }

    [XmlAttribute(AttributeName = "UID")]
    public int UID { get; set; }

    [XmlAttribute(AttributeName = "SegmentUID")]
    public string SegmentUID { get; set; }

    [XmlAttribute(AttributeName = "AssignedEqUID")]
    public int AssignedEqUID { get; set; }

    [XmlAttribute(AttributeName = "AssignedLocationName")]
    public string AssignedLocationName { get; set; }

    /// <summary>
    /// Integer attributes such as this one stay 0 when the attribute is absent, and text that is
    /// not a valid integer makes deserialization throw.
    /// </summary>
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

    /// <summary>
    /// Navigation to the owning Segment. SegmentId is named so that the usual convention pairs it
    /// with this navigation as its foreign key.
    /// </summary>
    public Segment Segment { get; set; }
    public int SegmentId { get; set; }
}
