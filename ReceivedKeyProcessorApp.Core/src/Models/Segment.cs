/*
 * Maps one key segment to an XML element and to a Segment table row. Most values come from
 * attributes. The Encryptor, ContentType, SystemInfoBind and Size properties carry only column
 * names, so XmlSerializer handles them as child elements. A Segment owns its MIDSJTRS entries
 * through a wrapped list and points at one Edition through EditionId.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text;
using System.Xml.Serialization;

namespace ReceivedKeyProcessorApp.Core.Models;

[XmlRoot(ElementName = "Segment")]
[Table("Segment")]
public class Segment
{
    /// <summary>
    /// Database identity key, separate from the UID value read from XML.
    /// </summary>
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

    [XmlAttribute(AttributeName = "SegmentEffectiveDate")]
    public string SegmentEffectiveDate { get; set; }

    [XmlAttribute(AttributeName = "SegmentExpirationDate")]
    public string SegmentExpirationDate { get; set; }

    [XmlAttribute(AttributeName = "TextID")]
    public string TextID { get; set; }

    [XmlAttribute(AttributeName = "EncryptorSegment")]
    public int EncryptorSegment { get; set; }

    [XmlAttribute(AttributeName = "EncryptedKeySize")]
    public int EncryptedKeySize { get; set; }

    /// <summary>
    /// The encrypted key text is kept exactly as read. EncryptedKeySize and ContentEncoding
    /// describe it, but nothing in this class checks them against it.
    /// </summary>
    [XmlAttribute(AttributeName = "EncryptedKey")]
    public string EncryptedKey { get; set; }

    [XmlAttribute(AttributeName = "Content-Encoding")]
    public string ContentEncoding { get; set; }

    [XmlAttribute(AttributeName = "EncryptionType")]
    public int EncryptionType { get; set; }

    [Column("EncryptorShortTitle")]
    public string EncryptorShortTitle { get; set; }
    [Column("EncryptorEdition")]
    public string EncryptorEdition { get; set; }
    [Column("EncryptorRegister")]
    public string EncryptorRegister { get; set; }
    [Column("EncryptorTextID")]
    public string EncryptorTextID { get; set; }
    [Column("ContentType")]
    public string ContentType { get; set; }
    [Column("SystemInfoBind")]
    public int SystemInfoBind { get; set; }
    [Column("Size")]
    public int Size { get; set; }
    /// <summary>
    /// Serialized as a wrapper element named MIDSJTRS, whose children are each one MIDSJTRS entry.
    /// </summary>
    [XmlArray("MIDSJTRS")]
    [XmlArrayItem("MIDSJTRS")]
    public List<MIDSJTRS> MIDSJTRS { get; set; }
    public Edition Edition { get; set; }
    public int EditionId { get; set; }

    [XmlAttribute(AttributeName = "SegmentName")]
    public string SegmentName { get; set; }

    [XmlAttribute(AttributeName = "SegmentData")]
    public string SegmentData { get; set; }

    [XmlAttribute(AttributeName = "SegmentType")]
    public int SegmentType { get; set; }

    /// <summary>
    /// Raw bytes with no XML mapping. XmlSerializer writes a byte array as base64 text inside a
    /// child element.
    /// </summary>
    public byte[] SegmentHash { get; set; }
}
