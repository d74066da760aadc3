namespace ReceivedKeyProcessorApp.Models;

/// <summary>
/// Waveform affiliations the mission plan's BTEK, EKEK and EFEK tags carry.
/// </summary>
public enum WaveFormAfil
{
    /// <summary>
    /// The mission groups' key network. No file names its number; it is taken as the Link-16/TADIL-J
    /// entry of MidsJTRSWaveformAffEnum, the waveform the mission plan's tag builder falls back to
    /// when a template gives none.
    /// </summary>
    SDN = 0x0F,
}
