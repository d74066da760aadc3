/*
 * Plain data classes hold the decoded tag fields, together with read-only properties that turn
 * numeric codes into display labels. MIDS_JTRS_Tag holds one control part and one extension part,
 * both created on construction, and the control part holds a key-effectivity object that is also
 * created up front. MIDS_KeyEffectivity turns StartTime, a count of seconds from the UTC epoch set
 * in its code, into text, and ParseStartTime converts such text back into seconds.
 * MissionValidationFinding is a separate record of one check result.
 */
using System;

namespace ReceivedKeyProcessorApp.Services
{
    public class MIDS_JTRS_Tag
    {
        /// <summary>
        /// Both parts default to new instances, so a freshly constructed tag can be encoded without
        /// null checks.
        /// </summary>
        public MIDS_ControlTag ControlTag { get; set; } = new();
        public MIDS_ExtensionTag ExtensionTag { get; set; } = new();
    }

    public class MIDS_ControlTag
    {
        public uint InternalJTRSKeyID { get; set; }
        public int Spare1 { get; set; }
        public int KeyFunction { get; set; }
        public int Spare2 { get; set; }
        public int Classification { get; set; }
        public int Compartment { get; set; }
        public int CEAAffiliation { get; set; }
        public int WaveformAffiliation { get; set; }
        public int UpdateMethod { get; set; }
        public int UpdateRule { get; set; }
        public int UpdateCount { get; set; }
        /// <summary>
        /// This holds the CRC as decoded; Encode computes its own value and does not read this
        /// property.
        /// </summary>
        public ushort ControlTagCRC { get; set; }

        // Display-friendly properties
        public string StartTimeFormatted => KeyEffectivity?.StartTimeFormatted ?? string.Empty;
        public int CryptoPeriodValue => KeyEffectivity?.CryptoPeriod ?? 0;
        public int ControlMethodValue => KeyEffectivity?.ControlMethod ?? 0;

        public string KeyFunctionValue
        {
            get => GetKeyFunctionName(KeyFunction);
        }

        /// <summary>
        /// Each known code maps to a label that ends with its hex value. Any other value gives
        /// "Unknown" followed by two hex digits, for example 0x01 gives Unknown (0x01).
        /// </summary>
        private string GetKeyFunctionName(int value)
        {
            return value switch
            {
                0x00 => $@"Not Defined (0x00)",
                0x03 => $@"FIREFLY/CROSSTALK KEY (Basic Only) (0x03)",
                0x05 => $@"Key Encryption Key (KEK) (0x05)",
                0x06 => $@"Key Production Key (KPK) (0x06)",
                0x09 => $@"Message Signature Key (MSK) (0x09)",
                0x0A => $@"QUADRANT Key Encryption Key (QKEK) (0x0A)",
                0x0C => $@"Traffic Encryption Key (TEK) (0x0C)",
                0x0F => $@"Transmission Security Key (TSK) (0x0F)",
                0x11 => $@"ECU Key Encryption Key (ECU KEK) (0x11)",
                0x12 => $@"FIREFLY Key in Enhanced Format (0x12)",
                0x14 => $@"Enhanceable Basic-format FIREFLY Key (0x14)",
                0x17 => $@"Algorithm Encryption Key (0x17)",
                0x18 => $@"Algorithm Signing Modulus (0x18)",
                0x1B => $@"Initial KEK (DS-100-2) (0x1B)",
                0x1D => $@"File Encryption Key (FEK) (0x1D)",
                0x1E => $@"Reserved for Standardized Use (0x1E)",
                0x2D => $@"FIREFLY Vector (Traffic Encryption) (0x2D)",
                0x2E => $@"FIREFLY Vector (Key Encryption) (0x2E)",
                0x30 => $@"CSS Class 3 Device Certificate (0x30)",
                0x33 => $@"Linux Class 3 Device Certificate (0x33)",
                0x35 => $@"DoD Root Certificate (0x35)",
                0x36 => $@"RCDD UBTEK (0x36)",
                0x3F => $@"Not Applicable (0x3F)",
                _ => $@"Unknown (0x{value:X2})"
            };
        }

        public string WaveformInstanceID { get; set; } = "";
        public string KeySlotReferenceID { get; set; } = "";
        public MIDS_KeyEffectivity KeyEffectivity { get; set; } = new();
    }

    public class MIDS_ExtensionTag
    {
        public uint InternalJTRSKeyID { get; set; }
        public int Spare { get; set; }
        public int SourceTagDataFormatType { get; set; }
        public uint ECUKEKID { get; set; }
        public string SourceTagDataFormatTypeValue
        {
            get => GetSourceTagDataFormatTypeName(SourceTagDataFormatType);
        }

        /// <summary>
        /// The field is two bits wide, so a decoded tag always hits one of the four named cases.
        /// "Unknown" appears only when the property is set directly to another value.
        /// </summary>
        private string GetSourceTagDataFormatTypeName(int value)
        {
            return value switch
            {
                0 => @"Operator (0)",
                1 => @"DS-100-1 (1)",
                2 => @"DS-100-2 (2)",
                3 => @"JTRS (3)",
                _ => $@"Unknown ({value})"
            };
        }

        public string ShortTitle { get; set; } = "";
        public string Edition { get; set; } = "";
        /// <summary>
        /// Only 36 bits are stored on the wire, because Encode masks this value.
        /// </summary>
        public long Register { get; set; }
        public int Spare3 { get; set; }
        /// <summary>
        /// Only the low 8 bits reach the wire and the ECU KEK ID hash.
        /// </summary>
        public int SegmentNumber { get; set; }
        public string TagDS1001TextField { get; set; } = "";
        public uint OverallTagCRC { get; set; }
    }

    public class MIDS_KeyEffectivity
    {
        /// <summary>
        /// Two sentinel values exist: all ones means immediate and zero means operator controlled.
        /// Any other value is seconds after the epoch.
        /// </summary>
        public uint StartTime { get; set; }
        public int CryptoPeriod { get; set; }
        public string CryptoPeriodValue
        {
            get => GetCryptoPeriodName(CryptoPeriod);
        }

        public int ControlMethod { get; set; }
        public string ControlMethodValue
        {
            get => GetControlMethodName(ControlMethod);
        }

        // Convert UpdateStartTime to formatted date/time string
        public string StartTimeFormatted
        {
            get
            {
                // The sentinels are checked before any date arithmetic, so neither is shown as a
                // date.
                if (StartTime == 0xFFFFFFFF) return "Immediate (0xFFFFFFFF)";
                if (StartTime == 0x00000000) return $@"Operator Controlled (0x00000000)";

                // Start of epoch is 2000-01-01 00:00:00 UTC
                var epoch = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                // For example, 90061 seconds is one day plus 01:01:01, so the text shows the day
                // after the epoch at 01:01:01.000 GMT. The largest uint, about 136 years of
                // seconds, stays within DateTime's range.
                var timeSpan = TimeSpan.FromSeconds(StartTime);
                var dateTime = epoch + timeSpan;
                return dateTime.ToString("yyyy-MM-dd HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture) + " GMT";
            }
        }
        /// <summary>
        /// Parses a formatted start time back to seconds since 2000-01-01.
        /// </summary>
        public static uint ParseStartTime(string dateTimeString)
        {
            // A blank or null input returns the immediate sentinel.
            if (string.IsNullOrWhiteSpace(dateTimeString))
                return 0xFFFFFFFF; // Default to immediate

            string cleanString = dateTimeString.Trim();

            // Expected formats: "yyyy-MM-dd HH:mm:ss.fff GMT" or "Operator Controlled (0x00000000)" or "Immediate"
            if (cleanString.StartsWith("Operator Controlled", StringComparison.OrdinalIgnoreCase))
                return 0x00000000;
            // The exact label "Immediate (0xFFFFFFFF)" does not match here and also fails both
            // parse attempts, but it still ends at the all-ones fallback below.
            if (cleanString.Equals("Immediate", StringComparison.OrdinalIgnoreCase))
                return 0xFFFFFFFF;

            // Strip trailing " GMT" if present
            cleanString = cleanString.TrimEnd('G', 'M', 'T', ' ', '.');

            // Try parsing with milliseconds
            if (DateTime.TryParseExact(cleanString, "yyyy-MM-dd HH:mm:ss.fff",
                System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.DateTimeStyles.None, out DateTime dt))
            {
                // SpecifyKind only labels the parsed value as UTC and applies no time-zone
                // conversion.
                var date = DateTime.SpecifyKind(dt, DateTimeKind.Utc);

                var epoch = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                var diff = date - epoch;
                // The cast truncates fractional seconds, so a value ending .999 returns the same
                // whole second as one ending .000.
                return (uint)diff.TotalSeconds;
            }

            // Fallback: try parsing without milliseconds
            if (DateTime.TryParseExact(cleanString, "yyyy-MM-dd HH:mm:ss",
                System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.DateTimeStyles.None, out DateTime dt2))
            {
                var date = DateTime.SpecifyKind(dt2, DateTimeKind.Utc);

                var epoch = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                return (uint)(date - epoch).TotalSeconds;
            }

            // Fallback to immediate if parsing fails
            return 0xFFFFFFFF;
        }

        /// <summary>
        /// The crypto period comes from a 4-bit nibble, so decoded values 8-15 are shown as
        /// "Unknown".
        /// </summary>
        private string GetCryptoPeriodName(int value)
        {
            return value switch
            {
                0 => $@"Op Controlled (0)",
                1 => $@"1 Day (1)",
                2 => $@"1 Week (2)",
                3 => $@"1 Month (3)",
                4 => $@"3 Months (4)",
                5 => $@"6 Months (5)",
                6 => $@"1 Year (6)",
                7 => @"Indefinite (7)",
                _ => $@"Unknown ({value})"
            };
        }

        /// <summary>
        /// The control method is also a 4-bit nibble, so decoded values 4-15 are shown as
        /// "Unknown".
        /// </summary>
        private string GetControlMethodName(int value)
        {
            return value switch
            {
                0 => $@"Op Controlled (0)",
                1 => $@"Waveform Controlled (1)",
                2 => $@"Auto Expire Rollover (2)",
                3 => $@"New Mission Load (3)",
                _ => $@"Unknown ({value})"
            };
        }
    }

    public class MissionValidationFinding
    {
        public MissionValidationCheck Check { get; set; }
        public string Message { get; set; } = string.Empty;
        public bool IsBlocking { get; set; }
        /// <summary>
        /// The array defaults to empty, so it is not null unless it is set to null.
        /// </summary>
        public int[] GroupNumbers { get; set; } = Array.Empty<int>();
    }
}
