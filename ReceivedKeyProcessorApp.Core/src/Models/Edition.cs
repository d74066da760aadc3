/*
 * Describes one XML Edition element and its table row: the edition's name, dates, durations and
 * control codes read from attributes, plus Segment and EditionCaveat child elements. Several
 * properties marked only with Column carry no XmlAttribute, so XmlSerializer handles them as child
 * elements rather than attributes. Each Edition hangs off one ShortTitle through ShortTitleId.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Xml.Serialization;

namespace ReceivedKeyProcessorApp.Core.Models
{
    [XmlRoot(ElementName = "Edition")]
    [Table("Edition")]
    public class Edition
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int EditionId { get; set; }
        /// <summary>
        /// The XML attribute is named Edition, like the class, and a C# member cannot share its
        /// enclosing type's name, so the property is called EditionName.
        /// </summary>
        [XmlAttribute(AttributeName = "Edition")]
        public string EditionName { get; set; }
        [XmlAttribute(AttributeName = "ALC")]
        public int ALC { get; set; }
        [XmlAttribute(AttributeName = "Classification")]
        public int Classification { get; set; }
        [XmlAttribute(AttributeName = "NATOOwnership")]
        public int NATOOwnership { get; set; }
        [XmlAttribute(AttributeName = "KeyUse")]
        public int KeyUse { get; set; }
        /// <summary>
        /// Dates and durations stay strings exactly as read; nothing here parses them into date or
        /// time types.
        /// </summary>
        [XmlAttribute(AttributeName = "EffectiveDate")]
        public string EffectiveDate { get; set; }
        [XmlAttribute(AttributeName = "SupersessionDate")]
        public string SupersessionDate { get; set; }
        [XmlAttribute(AttributeName = "SupersessionDuration")]
        public string SupersessionDuration { get; set; }
        [Column("KeyPurpose")]
        public char KeyPurpose { get; set; }
        [Column("HandlingRestriction")]
        public int HandlingRestriction { get; set; }
        [Column("IsForeignReleaseable")]
        public bool IsForeignReleaseable { get; set; }
        [Column("IssueFillControl")]
        public int IssueFillControl { get; set; }
        [Column("EquipType")]
        public string EquipType { get; set; }
        [Column("Release")]
        public string Release { get; set; }

        [XmlAttribute(AttributeName = "SupersessionUnits")]
        public int SupersessionUnits { get; set; }
        [XmlAttribute(AttributeName = "CryptoDuration")]
        public string CryptoDuration { get; set; }
        [XmlAttribute(AttributeName = "CryptoUnits")]
        public int CryptoUnits { get; set; }
        /// <summary>
        /// Register is a long, so values beyond the int range still deserialize.
        /// </summary>
        [XmlAttribute(AttributeName = "Register")]
        public long Register { get; set; }
        /// <summary>
        /// Unlike EditionCaveats, Segment has no initializer, so it stays null until something sets
        /// it.
        /// </summary>
        [XmlElement(ElementName = "Segment")]
        public List<Segment> Segment { get; set; }

        public ShortTitle ShortTitle { get; set; }

        public int ShortTitleId { get; set; }

        /// <summary>
        /// Starts as an empty list, so an Edition built in code never has a null caveat list.
        /// </summary>
        [XmlElement(ElementName = "EditionCaveat")]
        public virtual List<EditionCaveat> EditionCaveats { get; set; } = new();
    }
}
