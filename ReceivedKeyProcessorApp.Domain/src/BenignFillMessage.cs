/*
 * Holds one benign fill message, read from XML attributes and stored as a table row. Each XML
 * attribute maps to a property of the same name, except the two hyphenated encoding attributes,
 * which get property and column names without the hyphen. Each row is tied to a parent
 * Tier3Payload through Tier3PayloadId.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Xml.Serialization;

namespace ReceivedKeyProcessorApp.Domain.Models;

[XmlRoot(ElementName = "BenignFillMessage")]
[Table("BenignFillMessage")]
public class BenignFillMessage
{
    /// <summary>
    /// The database assigns this key on insert, and no XML attribute is mapped to it, so it is
    /// never read from an attribute.
    /// </summary>
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    public int BenignFillMessageId { get; set; }
    [XmlAttribute(AttributeName = "UID")]
    public int UID { get; set; }
    [XmlAttribute(AttributeName = "MessageType")]
    public int MessageType { get; set; }
    [XmlAttribute(AttributeName = "TextID")]
    public string TextID { get; set; }
    [XmlAttribute(AttributeName = "LMDKPID")]
    public string LMDKPID { get; set; }
    [XmlAttribute(AttributeName = "DisplayKMID")]
    public string DisplayKMID { get; set; }
    [XmlAttribute(AttributeName = "KMIDSize")]
    public int KMIDSize { get; set; }
    [XmlAttribute(AttributeName = "KMID")]
    public string KMID { get; set; }
    /// <summary>
    /// This is nullable, so it stays null when the XML omits the attribute.
    /// </summary>
    [XmlAttribute(AttributeName = "KMIDContent-Encoding")]
    [Column("KMIDContentEncoding")]
    public string? KMIDContentEncoding { get; set; }
    [XmlAttribute(AttributeName = "UniversalID")]
    public string UniversalID { get; set; }
    [XmlAttribute(AttributeName = "TransactionNumber")]
    public string TransactionNumber { get; set; }
    [XmlAttribute(AttributeName = "PDUSize")]
    public int PDUSize { get; set; }
    [XmlAttribute(AttributeName = "DataSize")]
    public int DataSize { get; set; }
    [XmlAttribute(AttributeName = "Data")]
    public string Data { get; set; }
    /// <summary>
    /// As with KMIDContentEncoding, the hyphenated XML name cannot be an identifier, so the column
    /// is named explicitly.
    /// </summary>
    [XmlAttribute(AttributeName = "Content-Encoding")]
    [Column("ContentEncoding")]
    public string? ContentEncoding { get; set; }

    public Tier3Payload? Tier3Payload { get; set; }
    public int Tier3PayloadId { get; set; }
}
