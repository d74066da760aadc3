using System;

namespace ReceivedKeyProcessorApp.Services
{
    /// <summary>
    /// What TestKeyGenerationService makes: one short title with the editions from StartingEdition
    /// to EndingEdition. The int fields hold ids of the lookup rows (KeyUses, KeyTypes,
    /// Classifications, KeyStatuses, Caveats, AccountingLegendCodes, Ownerships, MaterialTypes).
    /// </summary>
    public class TestKeyGenerationRequest
    {
        public string ShortTitle { get; set; } = string.Empty;

        public string StartingEdition { get; set; } = string.Empty;

        public string EndingEdition { get; set; } = string.Empty;

        public int KeyUse { get; set; }

        public int KeyType { get; set; }

        /// <summary>The first segment of the starting edition takes effect on this day.</summary>
        public DateTime StartingEffectiveDate { get; set; }

        public int Classification { get; set; }

        public int KeySource { get; set; }

        public int KeyStatus { get; set; }

        public string TextId { get; set; } = string.Empty;

        /// <summary>Bytes per key.</summary>
        public int KeyLength { get; set; }

        public int Caveat { get; set; }

        public int RegisterNumber { get; set; }

        public int ALC { get; set; }

        public int NATOOwnership { get; set; }

        /// <summary>A crypto period name that SegmentDatingService knows ("daily", "weekly", ...).</summary>
        public string CryptoPeriod { get; set; } = string.Empty;

        /// <summary>A supersession rate name that SegmentDatingService knows ("monthly", ...).</summary>
        public string SupersessionRate { get; set; } = string.Empty;

        public int MaterialType { get; set; }

        public KeyGenerationMode GenerationMode { get; set; }
    }
}
