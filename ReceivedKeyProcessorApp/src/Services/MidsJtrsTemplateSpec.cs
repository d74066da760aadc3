namespace ReceivedKeyProcessorApp.Services
{
    /// <summary>
    /// Immutable specification for a single MIDS/JTRS key-file template.
    /// </summary>
    public sealed record MidsJtrsTemplateSpec(
        /// <summary>Supported equipment.</summary>
        string Equipment,
        /// <summary>Location.</summary>
        string Location,
        /// <summary>JTRS key-function byte (0x0C=TEK, 0x11=KEK, 0x23=Unknown/KS0).</summary>
        byte KeyFunction,
        /// <summary>JTRS key-classification byte.</summary>
        byte Classification,
        /// <summary>JTRS compartment byte.</summary>
        byte Compartment,
        /// <summary>JTRS CEA-affiliation byte.</summary>
        byte CeaAffiliation,
        /// <summary>JTRS waveform-affiliation byte.</summary>
        byte WaveformAffiliation,
        /// <summary>JTRS waveform-instance-id string.</summary>
        string WaveformInstanceId,
        /// <summary>True when the waveform instance ID may be edited.</summary>
        bool WaveformInstanceIdEditable,
        /// <summary>JTRS key-slot-reference-id string.</summary>
        string KeySlotReferenceId,
        /// <summary>True when the key-slot-reference-id may be edited.</summary>
        bool KeySlotEditable,
        /// <summary>JTRS crypto-period byte.</summary>
        byte CryptoPeriod,
        /// <summary>JTRS control-method byte.</summary>
        byte ControlMethod,
        /// <summary>JTRS update-rule byte.</summary>
        byte UpdateRule,
        /// <summary>Source of the short-title and long-title fields.</summary>
        string SklUasSource)
    {
        /// <summary>Placeholder sentinel value for template fields.</summary>
        public const string PlaceholderMarker = "<<placeholder>>";
    }
}
