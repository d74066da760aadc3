namespace ReceivedKeyProcessorApp.Services.Soi;

/// <summary>
/// Unpacks and packs the 3-byte frequency record stored for every soi net in a time block.
/// Frequencies are in 100 Hz units.
/// <para/>
/// The first byte selects how the record is read:
/// <list type="bullet">
/// <item><description>&lt; 100 → a SINCGARS pair: two channel indexes in 25&#160;kHz steps from 30.000&#160;MHz</description></item>
/// <item><description>100–105 → a single LF frequency stored as an absolute value</description></item>
/// <item><description>106+ → a single HF frequency in 25&#160;kHz steps from 88.000&#160;MHz</description></item>
/// </list>
/// "No frequency" is <c>00 00 00</c>.
/// </summary>
public static class SincgarsFrequencyCodec
{
    /// <summary>Lowest SINCGARS-band frequency (30.000 MHz), in 100 Hz units.</summary>
    public const int SinCgarsLow = 300_000;

    /// <summary>Highest SINCGARS-band frequency (87.975 MHz), in 100 Hz units.</summary>
    public const int SinCgarsHigh = 879_750;

    /// <summary>SINCGARS channel step (25 kHz), in 100 Hz units.</summary>
    public const int SinCgarsChannelStep = 250;

    /// <summary>Base of the HF range above the SINCGARS band (88.000 MHz), in 100 Hz units.</summary>
    public const int NonSincgarsBase = 880_000;

    /// <summary>A manual/cue pair — each slot holds one frequency in 100 Hz units (0 = none).</summary>
    public readonly struct FrequencyPair
    {
        /// <summary>The manual (operator-tuned) frequency, or 0 if none.</summary>
        public uint Manual { get; init; }

        /// <summary>The cue frequency, or 0 if none.</summary>
        public uint Cue { get; init; }

        public FrequencyPair(uint manual, uint cue)
        {
            this.Manual = manual;
            this.Cue = cue;
        }
    }

    /// <summary>
    /// Decodes a 3-byte SINCGARS, LF or HF record starting at <paramref name="offset"/>.
    /// </summary>
    public static FrequencyPair Unpack(byte[] data, int offset)
    {
        if (data == null)
        {
            throw new ArgumentNullException(nameof(data));
        }
        if (offset < 0 || offset + 3 > data.Length)
        {
            throw new ArgumentOutOfRangeException(nameof(offset), "Range outside buffer.");
        }

        int b1 = data[offset];
        int b2 = data[offset + 1];
        int b3 = data[offset + 2];

        // The HF and LF forms read b2 and b3 as one little-endian 16-bit value.
        int record = (b3 * 256) + b2;
        uint lower = 0;
        uint upper = 0;

        if (b1 < 100)
        {
            // SINCGARS — channel indexes in 25 kHz steps from 30.000 MHz
            int lowHigh = b1 % 10;
            if (lowHigh != 0 || b2 != 0)
            {
                // Channel index 0 means the slot is empty, so stored indexes start at 1. Example:
                // b1 = 0, b2 = 1 gives 30.000 MHz (300000).
                lower = (uint)(((lowHigh * 256) + b2 - 1) * SinCgarsChannelStep + SinCgarsLow);
            }

            int highHigh = b1 / 10;
            if (highHigh != 0 || b3 != 0)
            {
                upper = (uint)(((highHigh * 256) + b3 - 1) * SinCgarsChannelStep + SinCgarsLow);
            }
        }
        else if (b1 > 105)
        {
            // HF — 25 kHz steps from 88.000 MHz
            lower = (uint)((((b1 - 106) * 65_536) + record) * SinCgarsChannelStep + NonSincgarsBase);
        }
        else
        {
            // LF — absolute value
            lower = (uint)(((b1 - 100) * 65_536) + record);
        }

        // The upper channel from b3 goes to Manual and the lower from b2 goes to Cue, matching how
        // Pack writes p2 and p1.
        return new FrequencyPair(upper, lower);
    }

    /// <summary>
    /// Encodes a manual/cue frequency pair (each slot in 100 Hz units, or 0 for absent; both 0 =
    /// no frequency). Two SINCGARS-band frequencies (or one with the other zero) are stored as
    /// channel indexes; a single LF (&lt; 30 MHz) or HF (≥ 88 MHz) frequency with the other slot
    /// zero is stored on its own.
    /// </summary>
    public static byte[] Pack(uint manual, uint cue)
    {
        if (manual == 0 && cue == 0)
        {
            return new byte[] { 0x00, 0x00, 0x00 };
        }

        if (IsSincgarsOrZero(manual) && IsSincgarsOrZero(cue))
        {
            // Example: cue 300250 (30.025 MHz) gives channel index 2. The range check stops the
            // high part from spilling into the other nibble of b1.
            int p1 = cue == 0 ? 0 : (int)((cue - SinCgarsLow) / SinCgarsChannelStep) + 1;
            int p2 = manual == 0 ? 0 : (int)((manual - SinCgarsLow) / SinCgarsChannelStep) + 1;
            if (p1 > 2320 || p2 > 2320)
            {
                throw new ArgumentException("SINCGARS channel index out of range.");
            }

            // b1 holds the high parts: tens digit for manual, units digit for cue. Example: p2 =
            // 300, p1 = 5 gives b1 = 10, b2 = 5, b3 = 44.
            byte b1 = (byte)(((p2 / 256) * 10) + (p1 / 256));
            return new byte[] { b1, (byte)(p1 % 256), (byte)(p2 % 256) };
        }

        // At least one frequency is outside the SINCGARS band
        if (manual == 0)
        {
            return PackSingle(cue);
        }

        if (cue == 0)
        {
            return PackSingle(manual);
        }

        throw new ArgumentException("A frequency pair must be two SINCGARS frequencies (or a single frequency with the other side zero).");
    }

    private static byte[] PackSingle(uint frequency)
    {
        if (frequency < SinCgarsLow)
        {
            // 100–105 with 16 bits below covers LF values up to 6 × 65536 − 1 in 100 Hz units.
            int typeByte = 100 + (int)(frequency / 65_536);
            if (typeByte > 105)
            {
                throw new ArgumentException("LF frequency out of range.");
            }

            return new byte[] { (byte)typeByte, (byte)(frequency & 0xFF), (byte)((frequency >> 8) & 0xFF) };
        }

        if (frequency >= NonSincgarsBase)
        {
            // HF is truncated down to whole 25 kHz steps, so any offset below one step is lost on
            // encoding.
            int steps = (int)((frequency - NonSincgarsBase) / SinCgarsChannelStep);
            int high = 106 + (steps / 65_536);
            if (high > 255)
            {
                throw new ArgumentException("HF frequency out of range.");
            }

            int remainder = steps % 65_536;
            return new byte[] { (byte)high, (byte)(remainder & 0xFF), (byte)((remainder >> 8) & 0xFF) };
        }

        throw new ArgumentException("A single frequency must be in the LF (< 30 MHz) or HF (>= 88 MHz) band; SINCGARS-band frequencies must be paired.");
    }

    private static bool IsSincgarsOrZero(uint frequency)
    {
        if (frequency == 0)
        {
            return true;
        }

        // Only exact 25 kHz channel points count as SINCGARS; an off-grid value inside the band
        // goes to PackSingle and is rejected there.
        return frequency >= SinCgarsLow && frequency <= SinCgarsHigh && ((frequency - SinCgarsLow) % SinCgarsChannelStep) == 0;
    }

    /// <summary>
    /// Formats a frequency (100 Hz units) in MHz — the zero case is an empty string, and the
    /// digit count varies with magnitude.
    /// </summary>
    public static string FormatFrequency(uint frequency)
    {
        if (frequency == 0)
        {
            return string.Empty;
        }

        // 100 Hz units, so 10000 per MHz; example: 300000 gives "30.00000".
        double mhz = frequency / 10_000d;
        if (mhz < 10)
        {
            return mhz.ToString("0.000000");
        }
        if (mhz < 100)
        {
            return mhz.ToString("00.00000");
        }
        if (mhz < 1_000)
        {
            return mhz.ToString("000.0000");
        }
        if (mhz < 10_000)
        {
            return mhz.ToString("0000.000");
        }
        if (mhz < 100_000)
        {
            return mhz.ToString("00000.00");
        }

        return mhz.ToString("000000.0");
    }
}
