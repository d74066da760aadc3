/*
 * Maps one key segment both to the Segment table and to an XML Segment element, with most values
 * carried as XML attributes. KeyType and KeyStatus are plain int columns that also serve as
 * foreign keys for the KeyTypeNavigation and KeyStatusNavigation lookups, which are kept out of
 * XML. Each segment belongs to one Edition through EditionId and may carry a list of MIDSJTRS
 * child items.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Xml.Serialization;

namespace ReceivedKeyProcessorApp.Domain.Models;

/// <summary>
/// Represents a key segment record.
/// </summary>
[XmlRoot(ElementName = "Segment")]
[Table("Segment")]
public class Segment
{
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    public int SegmentId { get; set; }

    [XmlAttribute(AttributeName = "UID")]
    public int UID { get; set; }

    [XmlAttribute(AttributeName = "KeySource")]
    public int KeySource { get; set; }

    [XmlAttribute(AttributeName = "KeyStatus")]
    public int KeyStatus { get; set; }

    [XmlAttribute(AttributeName = "KeyType")]
    public int KeyType { get; set; }

    [XmlAttribute(AttributeName = "Number")]
    public int Number { get; set; }

    [XmlAttribute(AttributeName = "RegisterNumber")]
    public long RegisterNumber { get; set; }

    [XmlAttribute(AttributeName = "SegmentEffectiveDate")]
    public string? SegmentEffectiveDate { get; set; }

    [XmlAttribute(AttributeName = "SegmentExpirationDate")]
    public string? SegmentExpirationDate { get; set; }

    [XmlAttribute(AttributeName = "TextID")]
    public string? TextID { get; set; } = null!;

    [XmlAttribute(AttributeName = "EncryptorSegment")]
    public int EncryptorSegment { get; set; }

    [XmlAttribute(AttributeName = "EncryptedKeySize")]
    public int EncryptedKeySize { get; set; }

    [XmlAttribute(AttributeName = "EncryptedKey")]
    public string EncryptedKey { get; set; } = null!;

    /// <summary>
    /// The XML attribute name contains a hyphen, which a C# identifier cannot, so the mapping is
    /// explicit.
    /// </summary>
    [XmlAttribute(AttributeName = "Content-Encoding")]
    public string? ContentEncoding { get; set; }

    [XmlAttribute(AttributeName = "EncryptionType")]
    public int EncryptionType { get; set; }

    public Edition Edition { get; set; } = null!;

    public int EditionId { get; set; }

    /// <summary>
    /// Ties the navigation to the KeyType int column, so changing KeyType changes which lookup row
    /// loads; XmlIgnore keeps the navigation out of serialized XML.
    /// </summary>
    [ForeignKey(nameof(KeyType))]
    [XmlIgnore]
    public virtual KeyType? KeyTypeNavigation { get; set; }
    [ForeignKey(nameof(KeyStatus))]
    [XmlIgnore]
    public virtual KeyStatus? KeyStatusNavigation { get; set; }
    public byte[]? SegmentHash { get; set; }

    [XmlAttribute(AttributeName = "SegmentName")]
    public string? SegmentName { get; set; }

    [XmlAttribute(AttributeName = "SegmentData")]
    public string? SegmentData { get; set; }

    [XmlAttribute(AttributeName = "SegmentType")]
    public int SegmentType { get; set; }

    /// <summary>
    /// Properties with only a Column attribute are not XmlIgnore, so XmlSerializer writes them as
    /// child elements rather than attributes.
    /// </summary>
    [Column("EncryptorShortTitle")]
    public string? EncryptorShortTitle { get; set; }

    [Column("EncryptorEdition")]
    public string? EncryptorEdition { get; set; }

    [Column("EncryptorRegister")]
    public string? EncryptorRegister { get; set; }

    [Column("EncryptorTextID")]
    public string? EncryptorTextID { get; set; }

    [Column("ContentType")]
    public string? ContentType { get; set; }

    [Column("SystemInfoBind")]
    public int SystemInfoBind { get; set; }

    [Column("Size")]
    public int Size { get; set; }

    /// <summary>
    /// Serializes as a MIDSJTRS wrapper element holding one MIDSJTRS element per item; a newly
    /// constructed Segment leaves this list unset.
    /// </summary>
    [XmlArray("MIDSJTRS")]
    [XmlArrayItem("MIDSJTRS")]
    public List<MIDSJTRS> MIDSJTRS { get; set; } = null!;
}
