/*
 * Maps a mission plan between XML and the MissionPlan table: name and description come from child
 * elements, the equipment profile comes from the EquipmentName attribute, and MissionGroups holds
 * its groups.
 */
using Newtonsoft.Json;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;
using System.Xml.Serialization;

namespace ReceivedKeyProcessorApp.Domain.Models
{
    [XmlRoot(ElementName = "MissionPlan")]
    [Table("MissionPlan")]
    public class MissionPlan
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Column("MissionId")]
        public int MissionId { get; set; }

        [XmlElement(ElementName = "MissionName")]
        [Column("MissionName")]
        public string MissionName { get; set; }

        [XmlElement(ElementName = "Description")]
        [Column("Description")]
        public string Description { get; set; }

        /// <summary>
        /// The XML calls this EquipmentName, while the property and column use EquipmentProfile.
        /// </summary>
        [XmlAttribute(AttributeName = "EquipmentName")]
        [Column("EquipmentProfile")]
        public string EquipmentProfile { get; set; }

        /// <summary>
        /// Starts empty rather than null, so callers can add groups at once.
        /// </summary>
        public ObservableCollection<MissionPlanGroup> MissionGroups { get; set; } = new ObservableCollection<MissionPlanGroup>();
    }
}
