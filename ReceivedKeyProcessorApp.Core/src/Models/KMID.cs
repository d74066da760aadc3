/*
 * Maps a KMID XML element onto a row of the KMID table: identifiers, universal and partition
 * codes, class and type levels, release and expiry data, handling and equipment codes, and an
 * encrypted key with its size and content encoding. Every property except the generated key and
 * the ShortTitle link is read from an XML attribute, and KMIDCaveat child elements fill the caveat
 * list. Each row belongs to one ShortTitle through ShortTitleId.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Xml.Serialization;

namespace ReceivedKeyProcessorApp.Core.Models
{
    [XmlRoot(ElementName = "KMID")]
    [Table("KMID")]
    public class KMID
    {
        /// <summary>
        /// KMIDId is the database identity; the XML value named KMID lands in KMIDValue instead,
        /// because a member cannot share the class's name.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int KMIDId { get; set; }
        [XmlAttribute(AttributeName = "UID")]
        public int UID { get; set; }
        [Column("KMIDValue")]
        [XmlAttribute(AttributeName = "KMID")]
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
        /// TestKey is a bool, so XmlSerializer accepts only xsd:boolean text here, such as true,
        /// false, 1 or 0.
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
        /// KeyPurpose is a char, which XmlSerializer writes and reads as its numeric code rather
        /// than as a letter.
        /// </summary>
        [XmlAttribute(AttributeName = "KeyPurpose")]
        public char KeyPurpose { get; set; }
        [XmlAttribute(AttributeName = "HandlingRestriction")]
        public int HandlingRestriction { get; set; }
        [Column("EquipmentType")]
        [XmlAttribute(AttributeName = "EquipmentType")]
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
        /// <summary>
        /// EncryptedKey holds the key text as received; ContentEncoding names how that text is
        /// encoded, and EncryptedKeySize records its size.
        /// </summary>
        [XmlAttribute(AttributeName = "EncryptedKey")]
        public string EncryptedKey { get; set; }
        [Column("ContentEncoding")]
        [XmlAttribute(AttributeName = "Content-Encoding")]
        public string ContentEncoding { get; set; }
        /// <summary>
        /// ShortTitle navigation, with ShortTitleId holding its key, the same link Edition uses.
        /// </summary>
        public ShortTitle ShortTitle { get; set; }

        public int ShortTitleId { get; set; }

        /// <summary>
        /// Starts empty, so a KMID built in code has a usable caveat list.
        /// </summary>
        [XmlElement(ElementName = "KMIDCaveat")]
        public virtual List<KMIDCaveat> KMIDCaveats { get; set; } = new();
    }
}
