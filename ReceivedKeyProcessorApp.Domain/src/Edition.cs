/*
 * Models a key edition both as an Entity Framework row and as an XML element that XmlSerializer
 * reads and writes. Code values such as ALC, Classification, NATOOwnership and KeyUse are stored
 * as plain integers, and navigation properties are tied to them through ForeignKey attributes and
 * kept out of XML. Segments and caveat links nest as repeated child elements. IsExpanded raises
 * PropertyChanged so that a bound view can follow its open state.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel;
using System.Xml.Serialization;

namespace ReceivedKeyProcessorApp.Domain.Models
{
    [XmlRoot(ElementName = "Edition")]
    [Table("Edition")]
    public class Edition : INotifyPropertyChanged
    {
        private bool _isExpanded;

        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int EditionId { get; set; }

        /// <summary>
        /// EditionName is the only property here whose XML attribute name differs from the property
        /// name; it reads the "Edition" attribute.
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

        [XmlAttribute(AttributeName = "Register")]
        public int Register { get; set; }

        /// <summary>
        /// Dates and durations are kept as the raw attribute text; nothing in this class parses
        /// them.
        /// </summary>
        [XmlAttribute(AttributeName = "EffectiveDate")]
        public string EffectiveDate { get; set; }

        [XmlAttribute(AttributeName = "SupersessionDate")]
        public string SupersessionDate { get; set; }

        [XmlAttribute(AttributeName = "SupersessionDuration")]
        public string SupersessionDuration { get; set; }

        [XmlAttribute(AttributeName = "SupersessionUnits")]
        public int SupersessionUnits { get; set; }

        [XmlAttribute(AttributeName = "CryptoDuration")]
        public string CryptoDuration { get; set; }

        [XmlAttribute(AttributeName = "CryptoUnits")]
        public int CryptoUnits { get; set; }

        /// <summary>
        /// XmlSerializer writes public settable members that have no Xml attribute and no
        /// XmlIgnore, such as these columns, as child elements by default.
        /// </summary>
        [Column("KeyPurpose")]
        public char KeyPurpose { get; set; }

        [Column("HandlingRestriction")]
        public int HandlingRestriction { get; set; }

        [Column("IsForeignReleaseable")]
        public bool IsForeignReleaseable { get; set; }

        [Column("IssueFillControl")]
        public int IssueFillControl { get; set; }

        /// <summary>
        /// The migrations create this column and Release as nullable, and importers leave both
        /// unset, so the properties are nullable too.
        /// </summary>
        [Column("EquipType")]
        public string? EquipType { get; set; }

        [Column("Release")]
        public string? Release { get; set; }

        public ShortTitle ShortTitle { get; set; }
        public int ShortTitleId { get; set; }

        /// <summary>
        /// The ForeignKey name refers to the int property Classification above, so that integer is
        /// the key into the Classifications table.
        /// </summary>
        [ForeignKey("Classification")]
        [XmlIgnore]
        public virtual Classification ClassificationNavigation { get; set; }

        [ForeignKey("KeyUse")]
        [XmlIgnore]
        public virtual KeyUse KeyUseNavigation { get; set; }

        [ForeignKey("NATOOwnership")]
        [XmlIgnore]
        public virtual Ownership OwnershipNavigation { get; set; }

        [ForeignKey("ALC")]
        [XmlIgnore]
        public virtual AccountingLegendCode AccountingLegendCodeNavigation { get; set; }

        /// <summary>
        /// XmlElement on a list makes each Segment a direct child of Edition with no wrapping
        /// element; the initializer keeps the list non-null for new instances.
        /// </summary>
        [XmlElement(ElementName = "Segment")]
        public List<Segment> Segment { get; set; } = new List<Segment>();

        // Navigation property for EditionCaveats
        [XmlElement(ElementName = "EditionCaveat")]
        public virtual List<EditionCaveat> EditionCaveats { get; set; } = new List<EditionCaveat>();

        // Helper properties
        public bool IsExpanded
        {
            get => _isExpanded;
            // Raises PropertyChanged on every assignment, even when the new value equals the old
            // one.
            set
            {
                _isExpanded = value;
                OnPropertyChanged(nameof(IsExpanded));
            }
        }

        /// <summary>
        /// Counts segments on demand and gives 0 when the list is null; XmlSerializer skips it
        /// because it is read-only, and NotMapped keeps it out of the table.
        /// </summary>
        [NotMapped]
        public int SegmentCount => Segment?.Count ?? 0;

        #region INotifyPropertyChanged Implementation

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// With no subscribers the null-conditional call does nothing; a subclass may override this
        /// to react to changes.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
