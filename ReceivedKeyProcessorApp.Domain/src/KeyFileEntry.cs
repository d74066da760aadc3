/*
 * Holds the metadata for one key file as a plain settable record, with an optional nested
 * MidsJtrsInfo block. When serialized with Newtonsoft.Json, the null optional fields are left out
 * of the output.
 */
using Newtonsoft.Json;

namespace ReceivedKeyProcessorApp.Domain.Models
{
    public class KeyFileEntry
    {
        public string FilePath { get; set; } = string.Empty;
        public string KeyType { get; set; } = string.Empty;
        public string ShortTitle { get; set; } = string.Empty;
        public string Edition { get; set; } = string.Empty;
        public string EffectiveDate { get; set; } = string.Empty;

        // --- Optional/Nullable fields ---
        public int? SegmentNumber { get; set; }

        /// <summary>
        /// A null value is omitted from JSON output. SegmentNumber has no such setting, so it is
        /// written as null.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string? WII { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string? CVLL { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public MidsJtrsInfo? MidsJtrs { get; set; }

        public long FileSizeBytes { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string? FileHash { get; set; }
    }
}
