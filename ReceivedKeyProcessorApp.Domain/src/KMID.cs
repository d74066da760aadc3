/*
 * Maps one KMID record two ways: XmlSerializer fills it from a KMID element whose scalar values
 * arrive as XML attributes, and the data-annotation attributes map the same properties onto the
 * KMID table. Repeated KMIDCaveat child elements become the KMIDCaveats list. The three Navigation
 * properties are hidden from XML and are resolved through the ALC, KeyUse and OperationalClass
 * integer keys. Integer and bool attributes must hold parseable text or deserialization fails, and
 * an absent attribute leaves its property at the default. Date-like values such as ExpirationDate
 * stay raw strings, so no date checking happens here.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text;
using System.Text.Json.Serialization;
using System.Xml.Serialization;

namespace ReceivedKeyProcessorApp.Domain.Models
{
    [XmlRoot(ElementName = "KMID")]
    [Table("KMID")]
    public class KMID
    {
        /// <summary>
        /// Identity key assigned by the database on insert; it carries no XmlAttribute, so
        /// XmlSerializer treats it as a child element and leaves it 0 when the XML has none.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int KMIDId { get; set; }

        [XmlAttribute(AttributeName = "UID")]
        public int UID { get; set; }

        /// <summary>
        /// A C# member may not share its enclosing type's name, so the XML attribute named KMID is
        /// bound to KMIDValue, and the column is named to match.
        /// </summary>
        [XmlAttribute(AttributeName = "KMID")]
        [Column("KMIDValue")]
        public string KMIDValue { get; set; }

        [XmlAttribute(AttributeName = "CurrentUniversal")]
        public string CurrentUniversal { get; set; }

        [XmlAttribute(AttributeName = "NextUniversal")]
        public string NextUniversal { get; set; }

        [XmlAttribute(AttributeName = "PartitionCode")]
        public string PartitionCode { get; set; }

        [XmlAttribute(AttributeName = "DAOCode")]
        public string DAOCode { get; set; }

        [XmlAttribute(AttributeName = "Class6Code")]
        public string Class6Code { get; set; }

        [XmlAttribute(AttributeName = "OperationalClass")]
        public int OperationalClass { get; set; }

        [XmlAttribute(AttributeName = "KeyTypeLevel")]
        public int KeyTypeLevel { get; set; }

        [XmlAttribute(AttributeName = "KeySeedOpAttr")]
        public string KeySeedOpAttr { get; set; }

        [XmlAttribute(AttributeName = "Releaseable")]
        public int Releaseable { get; set; }

        [XmlAttribute(AttributeName = "Release")]
        public string Release { get; set; }

        [XmlAttribute(AttributeName = "ExpirationDate")]
        public string ExpirationDate { get; set; }

        /// <summary>
        /// XmlSerializer accepts only true, false, 1 or 0 here; any other text makes
        /// deserialization throw.
        /// </summary>
        [XmlAttribute(AttributeName = "TestKey")]
        public bool TestKey { get; set; }

        [XmlAttribute(AttributeName = "ALC")]
        public int ALC { get; set; }

        [XmlAttribute(AttributeName = "IssueFillControl")]
        public int IssueFillControl { get; set; }

        [XmlAttribute(AttributeName = "KeyUse")]
        public int KeyUse { get; set; }

        /// <summary>
        /// XmlSerializer reads and writes a char as its numeric character code, so this attribute
        /// holds a number such as 65 rather than the letter A.
        /// </summary>
        [XmlAttribute(AttributeName = "KeyPurpose")]
        public char KeyPurpose { get; set; }

        [XmlAttribute(AttributeName = "HandlingRestriction")]
        public int HandlingRestriction { get; set; }

        [XmlAttribute(AttributeName = "EquipmentType")]
        [Column("EquipmentType")]
        public string EquipmentType { get; set; }

        [XmlAttribute(AttributeName = "AddInfoLine1")]
        public string AddInfoLine1 { get; set; }

        [XmlAttribute(AttributeName = "AddInfoLine2")]
        public string AddInfoLine2 { get; set; }

        [XmlAttribute(AttributeName = "FreeFormID")]
        public string FreeFormID { get; set; }

        [XmlAttribute(AttributeName = "SystemData")]
        public string SystemData { get; set; }

        [XmlAttribute(AttributeName = "TextID")]
        public string TextID { get; set; }

        [XmlAttribute(AttributeName = "EncryptedKeySize")]
        public int EncryptedKeySize { get; set; }

        [XmlAttribute(AttributeName = "KeySource")]
        public int KeySource { get; set; }

        [XmlAttribute(AttributeName = "KeyStatus")]
        public int KeyStatus { get; set; }

        [XmlAttribute(AttributeName = "KeyType")]
        public int KeyType { get; set; }

        [XmlAttribute(AttributeName = "EncryptionType")]
        public int EncryptionType { get; set; }

        [XmlAttribute(AttributeName = "EncryptedKey")]
        public string EncryptedKey { get; set; }

        /// <summary>
        /// The hyphen in the XML attribute name is not legal in a C# identifier, so the property
        /// and column drop it.
        /// </summary>
        [XmlAttribute(AttributeName = "Content-Encoding")]
        [Column("ContentEncoding")]
        public string ContentEncoding { get; set; }

        /// <summary>
        /// Caveat elements sit directly under KMID with no wrapper element; the initializer keeps
        /// the list empty rather than null when none appear.
        /// </summary>
        [XmlElement(ElementName = "KMIDCaveat")]
        public virtual List<KMIDCaveat> KMIDCaveats { get; set; } = new List<KMIDCaveat>();

        // Navigation Properties

        public ShortTitle ShortTitle { get; set; }

        public int ShortTitleId { get; set; }

        /// <summary>
        /// Uses the integer ALC property as the foreign key; XmlIgnore keeps XmlSerializer from
        /// walking into the related object, as on the two navigations below.
        /// </summary>
        [ForeignKey("ALC")]
        [XmlIgnore]
        public virtual AccountingLegendCode AccountingLegendCodeNavigation { get; set; }

        [ForeignKey("KeyUse")]
        [XmlIgnore]
        public virtual KeyUse KeyUseNavigation { get; set; }

        [ForeignKey("OperationalClass")]
        [XmlIgnore]
        public virtual Classification ClassificationNavigation { get; set; }
    }
}
