/*
 * Result container for frequency parsing: a success flag, an error message, and parsed single
 * channels plus inclusive ranges.
 */
using System.Collections.Generic;

namespace ReceivedKeyProcessorApp.Services.Soi
{
    public sealed class FrequencyParseResult
    {
        public bool Ok { get; set; }
        public string Error { get; set; } = string.Empty;
        /// <summary>
        /// Get-only lists start empty, so callers add to them rather than replace them.
        /// </summary>
        public List<int> Channels { get; } = new();
        /// <summary>Inclusive ranges as (start, end) channel pairs.</summary>
        public List<(int Start, int End)> Ranges { get; } = new();
    }
}
