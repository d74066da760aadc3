/*
 * Maps one mission plan to both an XML element and a MissionPlan table row. Each property's XML
 * name matches its column name, but that name does not always match the C# name: EquipmentProfile,
 * the Id-suffixed properties and EncryptionType are stored under shorter names. Dates and most
 * identifiers stay raw strings, so no format is checked when they are read.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Xml.Serialization;

namespace ReceivedKeyProcessorApp.Core.Models;

[XmlRoot(ElementName = "MissionPlan")]
[Table("MissionPlan")]
public class MissionPlan
{
    /// <summary>
    /// Identity key generated by the database. With no XML mapping, XmlSerializer writes it as a
    /// child element.
    /// </summary>
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    [Column("MissionId")]
    public int MissionId { get; set; }

    /// <summary>
    /// Read as a child element, while the other XML-mapped fields here are attributes.
    /// </summary>
    [XmlElement(ElementName = "MissionName")]
    [Column("MissionName")]
    public string MissionName { get; set; }

    [XmlAttribute(AttributeName = "EquipmentName")]
    [Column("EquipmentName")]
    public string EquipmentProfile { get; set; }

    /// <summary>
    /// The attribute and the column are both named BTEKShortTitle, but C# code and queries use the
    /// Id-suffixed property name.
    /// </summary>
    [XmlAttribute(AttributeName = "BTEKShortTitle")]
    [Column("BTEKShortTitle")]
    public int BTEKShortTitleId { get; set; }

    [XmlAttribute(AttributeName = "BTEKEditionStart")]
    [Column("BTEKEditionStart")]
    public int BTEKStartEditionId { get; set; }

    [XmlAttribute(AttributeName = "BTEKEditionEnd")]
    [Column("BTEKEditionEnd")]
    public int BTEKEndEditionId { get; set; }

    [XmlAttribute(AttributeName = "WKEKShortTitle")]
    [Column("WKEKShortTitle")]
    public int WKEKShortTitleId { get; set; }

    [XmlAttribute(AttributeName = "WKEKEdition")]
    [Column("WKEKEdition")]
    public int WKEKEditionId { get; set; }

    [XmlAttribute(AttributeName = "KS0ShortTitle")]
    [Column("KS0ShortTitle")]
    public int KS0ShortTitleId { get; set; }

    [XmlAttribute(AttributeName = "KS0Edition")]
    [Column("KS0Edition")]
    public int KS0EditionId { get; set; }

    [XmlAttribute(AttributeName = "MissionWII")]
    [Column("MissionWII")]
    public string MissionWII { get; set; }

    [XmlAttribute(AttributeName = "MissionCVLL")]
    [Column("MissionCVLL")]
    public string MissionCVLL { get; set; }

    [XmlAttribute(AttributeName = "Encryption")]
    [Column("Encryption")]
    public string EncryptionType { get; set; }

    [XmlAttribute(AttributeName = "StartDate")]
    [Column("StartDate")]
    public string StartDate { get; set; }

    [XmlAttribute(AttributeName = "EndDate")]
    [Column("EndDate")]
    public string EndDate { get; set; }

    [XmlAttribute(AttributeName = "PlanName")]
    [Column("PlanName")]
    public string PlanName { get; set; }

    [XmlAttribute(AttributeName = "Description")]
    [Column("Description")]
    public string Description { get; set; }

    [XmlAttribute(AttributeName = "Status")]
    [Column("Status")]
    public int Status { get; set; }
}
