/*
 * Describes a mission manifest as a plain object tree for JSON through Newtonsoft.Json:
 * SdaManifest holds mission text fields, a Location with a list of AorData points, and a
 * KeysManifest. KeysManifest sorts keys into five lists, each entry a short title with its
 * editions, and each edition lists its segments. Strings default to empty and collections to empty
 * lists, so a fresh manifest serializes with "" and [] instead of null. Dates and timestamps are
 * plain strings that nothing here parses.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace ReceivedKeyProcessorApp.Domain.Models
{
    public class SdaManifest
    {
        public string MissionName { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        public string EquipmentProfile { get; set; } = string.Empty;
        public string StartDate { get; set; } = string.Empty;
        public string EndDate { get; set; } = string.Empty;
        public string CreatedAt { get; set; } = string.Empty;
        /// <summary>
        /// Defaults to 1.0 when the producer does not set a version.
        /// </summary>
        public string Version { get; set; } = "1.0";
        public LocationData Location { get; set; } = new LocationData();
        public KeysManifest Keys { get; set; } = new KeysManifest();
    }

    /// <summary>
    /// Holds five independent lists of the same entry type; nothing here stops one short title from
    /// appearing in more than one list.
    /// </summary>
    public class KeysManifest
    {
        public List<BtekShortTitleManifest> BTEK { get; set; } = new List<BtekShortTitleManifest>();
        public List<BtekShortTitleManifest> WBKEK { get; set; } = new List<BtekShortTitleManifest>();
        public List<BtekShortTitleManifest> WKEK { get; set; } = new List<BtekShortTitleManifest>();
        public List<BtekShortTitleManifest> KSO { get; set; } = new List<BtekShortTitleManifest>();
        public List<BtekShortTitleManifest> JA { get; set; } = new List<BtekShortTitleManifest>();
    }

    public class BtekShortTitleManifest
    {
        public string ShortTitle { get; set; } = string.Empty;
        public List<BtekEditionManifest> Editions { get; set; } = new List<BtekEditionManifest>();
    }

    public class BtekEditionManifest
    {
        public string Edition { get; set; } = string.Empty;
        public List<SegmentData> Segments { get; set; } = new List<SegmentData>();
        /// <summary>
        /// Defaults to 0 and is always written, unlike the nullable fields below.
        /// </summary>
        public int Register { get; set; }

        /// <summary>
        /// Newtonsoft.Json drops each of these nullable fields from the output when it is null, so
        /// an edition only shows the ones that were set.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string? Wii { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string? Cvll { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string? EncryptionType { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string? EcuKekSourceShortTitle { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string? EcuKekSourceEdition { get; set; }

        /// <summary>
        /// A nullable int, unlike SegmentData.SegmentNumber, so it is left out of the JSON when no
        /// source segment is set.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int? EcuKekSourceSegment { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string? Ks0ShortTitle { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string? Ks0Edition { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int? Ks0Segment { get; set; }
    }

    public class LocationData
    {
        public List<AorData> Aor { get; set; } = new List<AorData>();
    }

    public class AorData
    {
        public string Name { get; set; } = string.Empty;
        /// <summary>
        /// Plain doubles default to 0, so an AorData without coordinates serializes as 0, 0, 0
        /// rather than being omitted.
        /// </summary>
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double Altitude { get; set; }
    }

    /// <summary>
    /// Carries one short title and one edition as a flat record with the same optional fields as
    /// BtekEditionManifest; none of the other manifest types here refer to it.
    /// </summary>
    public class KeyTypeManifest
    {
        public string ShortTitle { get; set; } = string.Empty;
        public string Edition { get; set; } = string.Empty;
        public List<SegmentData> Segments { get; set; } = new List<SegmentData>();
        public int Register { get; set; }
        
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string? Wii { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string? Cvll { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string? EncryptionType { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string? EcuKekSourceShortTitle { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string? EcuKekSourceEdition { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int? EcuKekSourceSegment { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string? Ks0ShortTitle { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string? Ks0Edition { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int? Ks0Segment { get; set; }
    }

    public class SegmentData
    {
        /// <summary>
        /// A plain int, so an unset segment number is written as 0; the four strings below default
        /// to empty.
        /// </summary>
        public int SegmentNumber { get; set; }
        public string TextId { get; set; } = string.Empty;
        public string EffectiveDate { get; set; } = string.Empty;
        public string ExpirationDate { get; set; } = string.Empty;
        public string RelativePath { get; set; } = string.Empty;
    }
}
