/*
 * Scores raw byte buffers against five key-tag layouts (JMPS, TR, MIDS JTRS, IFF, and JMPS
 * followed by a DS-100-1 tag) and returns a TagParseResult holding the decoded model, a numeric
 * score, a per-check breakdown and warnings. Each Parse method returns early with score 0 when the
 * buffer is below its minimum length. Otherwise it reads fields at known offsets, mostly
 * big-endian, and adds points for every check that passes, such as CRC matches, repeated IDs, date
 * ranges and printable text. A final gate can reset the score to zero when a key identity check
 * fails, and IsValid is just score > 0. The composite parser runs ParseJMPS on its first 16 bytes
 * and weights that score into its own, while the MIDS JTRS and DS-100-1 parts hand byte arrays to
 * their decoder objects and CrcUtilities.
 */
using ReceivedKeyProcessorApp.Models;
using ReceivedKeyProcessorApp.Services;
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using Microsoft.Extensions.Logging;

namespace ReceivedKeyProcessorApp.Services
{
    /// <summary>
    /// Each Parse method builds its own result, score and breakdown list locally, so the only
    /// members shared across calls are the fields set in the constructor.
    /// </summary>
    public class BinaryTagParser
    {
        /// <summary>
        /// Decoder for the 32-byte DS-100-1 tag; ParseIFF and ParseCompositeJMPS use it to decode
        /// and CRC-check the embedded tag.
        /// </summary>
        private readonly DS100_1_TagDecoder _ds100_1Decoder;
        /// <summary>
        /// Decoder for the 103-byte MIDS JTRS tag, used only by ParseMIDSJTRS.
        /// </summary>
        private readonly MIDS_JTRS_TagDecoder _midsJtrsDecoder;
        /// <summary>
        /// Injected lookup that maps an equipment ID byte to a display name and decides whether the
        /// ID is a valid JMPS ID; ParseJMPS, and through it ParseCompositeJMPS, depend on it.
        /// </summary>
        private readonly EquipmentIdLookup _equipmentIdLookup;
        private readonly ILogger<BinaryTagParser> _logger;

        /// <summary>
        /// Both decoders are created here rather than injected, so each parser instance owns its
        /// own pair. The lookup is dereferenced in ParseJMPS without a null check, so passing null
        /// would make that call throw.
        /// </summary>
        public BinaryTagParser(EquipmentIdLookup equipmentIdLookup, ILogger<BinaryTagParser> logger)
        {
            _ds100_1Decoder = new DS100_1_TagDecoder();
            _midsJtrsDecoder = new MIDS_JTRS_TagDecoder();
            _equipmentIdLookup = equipmentIdLookup;
            _logger = logger;
        }

        #region JMPS Parsing

        /// <summary>
        /// Layout of the 16-byte JMPS header: byte 0 is the equipment ID, bytes 1-3 are spare, and
        /// bytes 4-7 hold the ASCII location. Bytes 8-11 hold the effectivity day, month and
        /// big-endian year, and bytes 12-15 hold the expiration date in the same form. Points come
        /// from the equipment ID (15), zero spare bytes (up to 10), each in-range date (10 each),
        /// an exact 16-byte length (10), expiration not before effectivity (10) and an alphanumeric
        /// location (20), for a maximum of 85.
        /// </summary>
        public TagParseResult ParseJMPS(ReadOnlySpan<byte> data)
        {
            // ConsumedBytes is 16 whatever the buffer length, and this includes the too-short
            // return below.
            var result = new TagParseResult { TagName = "JMPS", ConsumedBytes = 16 };
            double score = 0;
            var breakdown = new List<string>();

            // On this path the message goes into the result's own ScoreBreakdown, because the
            // local breakdown list is only assigned at the end. Model, IsValid and Description are
            // not set here.
            if (data.Length < 16)
            {
                result.ScoreBreakdown.Add("[0%] Data too short for JMPS");
                result.Score = 0;
                return result;
            }

            int offset = 0;
            byte equipmentId = data[offset++];
            byte[] spare = data.Slice(offset, 3).ToArray();
            offset += 3;
            // TrimEnd removes only trailing zero bytes, so a name padded with NULs shortens
            // cleanly. An embedded NUL or space stays in the string and later fails the
            // letter-or-digit check.
            string locationName = Encoding.ASCII.GetString(data.Slice(offset, 4)).TrimEnd('\0');
            offset += 4;
            byte effDay = data[offset++];
            byte effMon = data[offset++];
            // C# evaluates operands left to right, so the first byte is the high byte: 0x07 0xE8
            // gives (7 << 8) | 232 = 2024.
            ushort effYear = (ushort)((data[offset++] << 8) | data[offset++]);
            byte expDay = data[offset++];
            byte expMon = data[offset++];
            ushort expYear = (ushort)((data[offset++] << 8) | data[offset++]);

            var model = new JMPSModel
            {
                EquipmentId = equipmentId,
                Spare = spare,
                LocationName = locationName,
                EffectivityDay = effDay,
                EffectivityMonth = effMon,
                EffectivityYear = effYear,
                ExpirationDay = expDay,
                ExpirationMonth = expMon,
                ExpirationYear = expYear,
            };
            // A name starting with "Unknown" only adds a warning here; scoring and the gate depend
            // separately on IsValidJMPSId.
            model.EquipmentName = _equipmentIdLookup.GetName(model.EquipmentId);
            if (model.EquipmentName.StartsWith("Unknown"))
                result.Warnings.Add($"Unknown equipment ID 0x{model.EquipmentId:X2}");

            if (_equipmentIdLookup.IsValidJMPSId(equipmentId))
            {
                score += 15;
                breakdown.Add("[+15%] Valid JMPS equipment ID");
            }
            else
                breakdown.Add($"[0%] Invalid JMPS equipment ID: 0x{equipmentId:X2}");

            // Each non-zero spare byte adds its own warning and costs 3.33 points from a base of
            // 10. No non-zero bytes gives 10, one gives 6.67, and two give 3.34.
            int nonZeroSpare = 0;
            for (int i = 0; i < 3; i++)
                if (spare[i] != 0) { nonZeroSpare++; result.Warnings.Add($"Spare byte {i + 1} is non-zero: 0x{spare[i]:X2}"); }
            double sparePts = 10 - (nonZeroSpare * 3.33);
            if (sparePts > 0)
            {
                score += sparePts;
                breakdown.Add($"[+{sparePts:F1}%] Spare fields ({3 - nonZeroSpare}/3 zero)");
            }
            else
                breakdown.Add("[0%] Spare fields (all non-zero)");

            // Each field is range-checked on its own, so day 31 in a 30-day month passes here and
            // is only caught when the DateTime is built further down.
            bool validEffDate = effDay >= 1 && effDay <= 31 && effMon >= 1 && effMon <= 12 && effYear >= 1980 && effYear <= 2079;
            if (validEffDate) { score += 10; breakdown.Add("[+10%] Valid effectivity date"); }
            else
            {
                breakdown.Add("[0%] Effectivity date out of range");
                if (effDay < 1 || effDay > 31) result.Warnings.Add($"Effectivity day out of range: {effDay}");
                if (effMon < 1 || effMon > 12) result.Warnings.Add($"Effectivity month out of range: {effMon}");
                if (effYear < 1980 || effYear > 2079) result.Warnings.Add($"Effectivity year out of range: {effYear}");
            }

            bool validExpDate = expDay >= 1 && expDay <= 31 && expMon >= 1 && expMon <= 12 && expYear >= 1980 && expYear <= 2079;
            if (validExpDate) { score += 10; breakdown.Add("[+10%] Valid expiration date"); }
            else
            {
                breakdown.Add("[0%] Expiration date out of range");
                if (expDay < 1 || expDay > 31) result.Warnings.Add($"Expiration day out of range: {expDay}");
                if (expMon < 1 || expMon > 12) result.Warnings.Add($"Expiration month out of range: {expMon}");
                if (expYear < 1980 || expYear > 2079) result.Warnings.Add($"Expiration year out of range: {expYear}");
            }

            // A longer buffer is still decoded in full but misses these points. When
            // ParseCompositeJMPS passes a 16-byte slice, the points are always earned.
            if (data.Length == 16) { score += 10; breakdown.Add("[+10%] Valid length (16 bytes)"); }
            else breakdown.Add($"[0%] Length mismatch (got {data.Length}, expected 16)");

            // The DateTime is built only when both dates passed the range checks. An impossible
            // day such as 31 in month 4 makes the constructor throw ArgumentOutOfRangeException,
            // which derives from ArgumentException and is caught below. That costs only the
            // ordering points, since the range points were already added.
            try
            {
                if (validEffDate && validExpDate)
                {
                    var effDate = new DateTime(effYear, effMon, effDay);
                    var expDate = new DateTime(expYear, expMon, expDay);
                    // Equal dates count as a logical order. An inverted pair also sets
                    // ExpirationBeforeEffectivity, which the description builders print as a
                    // warning mark.
                    if (expDate >= effDate) { score += 10; breakdown.Add("[+10%] Logical date order"); }
                    else
                    {
                        breakdown.Add("[0%] Expiration < Effectivity");
                        model.ExpirationBeforeEffectivity = true;
                        result.Warnings.Add("⚠ Expiration < Effectivity");
                    }
                }
            }
            catch (ArgumentException ex)
            {
                breakdown.Add("[0%] Invalid date values: " + ex.Message);
                result.Warnings.Add("Invalid date values: " + ex.Message);
            }

            // An empty or all-space name fails IsNullOrWhiteSpace. Otherwise every character must
            // be a letter or digit, so 'AB C' fails because of its space.
            if (!string.IsNullOrWhiteSpace(locationName) && locationName.All(char.IsLetterOrDigit))
            {
                score += 20;
                breakdown.Add("[+20%] Valid ASCII LocationName");
            }
            else breakdown.Add("[0%] Invalid or empty LocationName");

            // An invalid equipment ID wipes every point earned above, so the other checks only
            // rank buffers whose ID is already valid. ParseCompositeJMPS relies on this when it
            // tests for a score of zero or less.
            if (!_equipmentIdLookup.IsValidJMPSId(equipmentId))
            {
                breakdown.Add("[GATE] Invalid JMPS equipment ID - result rejected");
                score = 0;
            }

            result.Model = model;
            result.Score = score;
            result.ScoreBreakdown = breakdown;
            // A valid ID alone gives 15 points, so IsValid is false exactly when the equipment-ID
            // gate fired.
            result.IsValid = score > 0;
            result.Description = BuildJMPSDescription(model);

            return result;
        }

        /// <summary>
        /// Equipment ID 0x0A, location 'ABCD' and effectivity day 5, month 3, year 2024 print as
        /// "Equip=0x0A (name), Loc='ABCD', Eff=2024-03-05". The 0000 format zero-pads small years.
        /// </summary>
        private string BuildJMPSDescription(JMPSModel model)
        {
            var sb = new StringBuilder();
            sb.Append($"JMPS – Equip=0x{model.EquipmentId:X2} ({model.EquipmentName}), ");
            sb.Append($"Loc='{model.LocationName}', ");
            sb.Append($"Eff={model.EffectivityYear:0000}-{model.EffectivityMonth:D2}-{model.EffectivityDay:D2}, ");
            sb.Append($"Exp={model.ExpirationYear:0000}-{model.ExpirationMonth:D2}-{model.ExpirationDay:D2}");
            if (model.ExpirationBeforeEffectivity)
                sb.Append(" ⚠ Expiration < Effectivity");
            return sb.ToString();
        }

        #endregion

        #region TR Parsing

        /// <summary>
        /// Layout of the fixed 104-byte TR tag: a 16-byte control block, a 2-byte Mini-Tag CRC at
        /// bytes 16-17, and an extension block that ends in a 4-byte overall CRC at bytes 100-103.
        /// Bytes past 104 count as key data and only earn presence points. The checks total 100
        /// points. The result is rejected only if both the Mini-Tag CRC and the repeated key ID
        /// fail.
        /// </summary>
        public TagParseResult ParseTR(ReadOnlySpan<byte> data)
        {
            var result = new TagParseResult { TagName = "TR", ConsumedBytes = 104 };
            double score = 0;
            var breakdown = new List<string>();

            if (data.Length < 104)
            {
                result.ScoreBreakdown.Add("[0%] Data too short for TR (min 104 bytes)");
                result.Score = 0;
                return result;
            }

            var model = new TRModel();
            int o = 0;

            // The key ID is bytes 0-3, big-endian. Bytes 4 and 5 keep only their low six bits,
            // because their top two bits are spare and are tested later.
            model.InternalTRKeyId = (uint)((data[o++] << 24) | (data[o++] << 16) | (data[o++] << 8) | data[o++]);
            model.KeyFunction = (byte)(data[o++] & 0x3F);
            model.Classification = (byte)(data[o++] & 0x3F);
            model.Compartment = data[o++];
            model.CEAAffiliation = data[o++];
            model.WaveformAffiliation = data[o++];
            // The key slot reference is bytes 9-12; bytes 6-8 are the single-byte compartment and
            // affiliation fields read just above.
            model.KeySlotReferenceId = (uint)((data[o++] << 24) | (data[o++] << 16) | (data[o++] << 8) | data[o++]);

            // Byte 13 packs two nibbles, so 0x52 gives UpdateMethod 5 and UpdateRule 2.
            byte pack = data[o++];
            model.UpdateMethod = (byte)((pack >> 4) & 0x0F);
            model.UpdateRule = (byte)(pack & 0x0F);

            model.UpdateCount = data[o++];
            // Spare3 takes all of byte 15, but the spare-bit check only tests the top three bits
            // of that byte.
            model.Spare3 = data[o++];

            // ---- bytes 16-17: Mini-Tag CRC (try both byte orders) ----
            byte[] dataArr = data.ToArray();

            // The span is copied to an array because CrcUtilities takes (array, offset, length),
            // and the copy includes any key data past byte 104. The stored CRC is read in both
            // byte orders, so bytes 0x12 0x34 give 0x1234 big-endian and 0x3412 little-endian.
            ushort bigEndianCrc = (ushort)((dataArr[16] << 8) | dataArr[17]);
            ushort littleEndianCrc = (ushort)((dataArr[17] << 8) | dataArr[16]);
            o += 2;

            // Two CRC-16 variants are computed over bytes 0-15, each paired with one byte order:
            // CCITT-FALSE with the big-endian value and reflected with the little-endian value.
            // The two crossed combinations are never compared.
            ushort calcA = CrcUtilities.CalculateCRC16CCITTFalse(dataArr, 0, 16);
            ushort calcB = CrcUtilities.CalculateCRC16CCITTReflected(dataArr, 0, 16);

            bool miniMatchA = (bigEndianCrc == calcA);
            bool miniMatchB = (littleEndianCrc == calcB);

            bool miniCrcMatches = miniMatchA || miniMatchB;
            // When neither variant matches, the little-endian reading is the one stored in the
            // model.
            model.MiniTagCrc = miniMatchA ? bigEndianCrc : littleEndianCrc;

            if (miniMatchA)
            {
                score += 25;
                breakdown.Add("[+25%] Mini-Tag CRC matches (CCITT-FALSE, big-endian)");
            }
            else if (miniMatchB)
            {
                score += 25;
                breakdown.Add("[+25%] Mini-Tag CRC matches (reflected, little-endian)");
            }
            else
            {
                breakdown.Add("[0%] Mini-Tag CRC mismatch");
                result.Warnings.Add($"TR Mini-Tag CRC mismatch: stored=0x{bigEndianCrc:X4}(BE)/0x{littleEndianCrc:X4}(LE), calculated=0x{calcA:X4}(CCITT-FALSE)/0x{calcB:X4}(reflected)");
            }

            // ---- Extension Block ----
            model.InternalTRKeyIdRepeat = (uint)((dataArr[o++] << 24) | (dataArr[o++] << 16) | (dataArr[o++] << 8) | dataArr[o++]);
            // The key ID repeat occupies bytes 18-21, and byte 22 keeps its low two bits as the
            // format. The remaining fields follow in order: WaveformInstanceId at 23-38, ECU KEK
            // ID at 39-42, ShortTitle at 43-66, Edition at 67-72, Register at 73-76 and
            // SegmentNumber at 77.
            model.SourceTagDataFormat = (byte)(dataArr[o++] & 0x03);
            model.WaveformInstanceId = Encoding.ASCII.GetString(dataArr, o, 16).TrimEnd('\0');
            o += 16;
            model.EcuKekId = (uint)((dataArr[o++] << 24) | (dataArr[o++] << 16) | (dataArr[o++] << 8) | dataArr[o++]);
            model.ShortTitle = Encoding.ASCII.GetString(dataArr, o, 24).TrimEnd('\0');
            o += 24;
            model.Edition = Encoding.ASCII.GetString(dataArr, o, 6).TrimEnd('\0');
            o += 6;
            model.Register = (uint)((dataArr[o++] << 24) | (dataArr[o++] << 16) | (dataArr[o++] << 8) | dataArr[o++]);
            model.SegmentNumber = dataArr[o++];
            // Byte 78 is skipped without being read, which keeps TextField at bytes 79-94.
            o++;
            model.TextField = Encoding.ASCII.GetString(dataArr, o, 16).TrimEnd('\0');
            o += 16;
            // The start time at bytes 95-98 counts seconds from 2000-01-01 UTC. FormatTRStartTime
            // treats two of its values as reserved.
            model.KeyEffectivityStartTime = (uint)((dataArr[o++] << 24) | (dataArr[o++] << 16) | (dataArr[o++] << 8) | dataArr[o++]);
            model.KeyEffectivityStartTimeFormatted = FormatTRStartTime(model.KeyEffectivityStartTime);
            // Byte 99 puts CryptoPeriod in its high nibble and ControlMethod in its low nibble.
            byte cryptoControlByte = dataArr[o++];
            model.CryptoPeriod = (byte)((cryptoControlByte >> 4) & 0x0F);
            model.ControlMethod = (byte)(cryptoControlByte & 0x0F);

            // Reading bytes 100-103 leaves o at 104, which matches ConsumedBytes.
            model.OverallCrc = (uint)((dataArr[o++] << 24) | (dataArr[o++] << 16) | (dataArr[o++] << 8) | dataArr[o++]);

            // Key ID repeat check
            bool keyIdMatches = (model.InternalTRKeyId == model.InternalTRKeyIdRepeat);
            // The key ID at bytes 0-3 must equal its copy at bytes 18-21. Together with the
            // Mini-Tag CRC, this check decides the final gate.
            if (keyIdMatches)
            {
                score += 15;
                breakdown.Add("[+15%] Internal TR Key ID repeat matches");
            }
            else
            {
                breakdown.Add("[0%] Internal TR Key ID repeat mismatch");
                result.Warnings.Add($"TR Internal Key ID mismatch: 0x{model.InternalTRKeyId:X8} vs 0x{model.InternalTRKeyIdRepeat:X8}");
            }

            // ShortTitle/Edition/TextField validation
            bool shortTitleValid = !string.IsNullOrWhiteSpace(model.ShortTitle) &&
                                   model.ShortTitle.All(c => char.IsLetterOrDigit(c) || char.IsWhiteSpace(c));
            if (shortTitleValid)
            {
                score += 15;
                breakdown.Add("[+15%] Valid ShortTitle");
            }
            else
                breakdown.Add("[0%] Invalid or empty ShortTitle");

            bool editionValid = !string.IsNullOrWhiteSpace(model.Edition) &&
                                model.Edition.All(c => char.IsLetterOrDigit(c) || char.IsWhiteSpace(c));
            // Edition and TextField only score when ShortTitle is also valid, so a bad ShortTitle
            // costs up to 35 points at once (15 + 10 + 10).
            if (shortTitleValid && editionValid)
            {
                score += 10;
                breakdown.Add("[+10%] Valid Edition");
            }
            else
                breakdown.Add("[0%] Invalid or empty Edition" + (shortTitleValid ? string.Empty : " (ShortTitle invalid)"));

            // Unlike ShortTitle and Edition, an empty TextField passes, and NULs embedded before
            // the trimmed tail are allowed.
            bool textFieldValid = model.TextField.All(c => c == 0 || char.IsLetterOrDigit(c) || char.IsWhiteSpace(c));
            if (shortTitleValid && textFieldValid)
            {
                score += 10;
                breakdown.Add("[+10%] Valid TextField");
            }
            else
                breakdown.Add("[0%] Invalid TextField" + (shortTitleValid ? string.Empty : " (ShortTitle invalid)"));

            // WaveformInstanceId check
            bool wfIdValid = model.WaveformInstanceId.All(c => c == 0 || (c >= 0x20 && c <= 0x7E));
            // An empty or NUL-padded ID passes; any character outside 0x20-0x7E fails.
            if (wfIdValid)
            {
                score += 5;
                breakdown.Add("[+5%] Valid WaveformInstanceId");
            }
            else
                breakdown.Add("[0%] Invalid WaveformInstanceId");

            // Spare bits validation
            if ((dataArr[4] & 0xC0) == 0 && (dataArr[5] & 0xC0) == 0 && (dataArr[15] & 0xE0) == 0 && (dataArr[22] & 0xC0) == 0)
            {
                // The bits tested are the top two of bytes 4, 5 and 22 and the top three of byte
                // 15; all of them must be zero to earn the points.
                score += 5;
                breakdown.Add("[+5%] Spare bits zero");
            }
            else
                breakdown.Add("[0%] Spare bits non-zero");

            // Key data presence
            if (data.Length > 104)
            {
                // Only the length of what follows byte 104 is checked; its content is never
                // examined.
                score += 5;
                breakdown.Add($"[+5%] Key data present ({data.Length - 104} bytes)");
            }
            else
                breakdown.Add("[0%] No key data after tag");

            // Overall CRC
            uint calcCrcAny = CrcUtilities.CalculateCRC32NonReflectedXorFFFF(dataArr, 0, 100);
            // The overall CRC covers bytes 0-99, and either CRC-32 variant is accepted. Only the
            // big-endian reading of bytes 100-103 is compared against them.
            uint calcCrcStd = CrcUtilities.CalculateCRC32IEEE8023(dataArr, 0, 100);
            bool overallMatch = (model.OverallCrc == calcCrcAny) || (model.OverallCrc == calcCrcStd);
            if (overallMatch)
            {
                score += 10;
                breakdown.Add("[+10%] Overall CRC matches");
            }
            else
            {
                breakdown.Add("[0%] Overall CRC mismatch");
                result.Warnings.Add($"TR Overall CRC mismatch: stored=0x{model.OverallCrc:X8}, calculated=0x{calcCrcAny:X8}(non-reflected)/0x{calcCrcStd:X8}(IEEE-802.3)");
            }

            // Final gate
            if (!miniCrcMatches && !keyIdMatches)
            {
                // Rejection needs both identity checks to fail; a single failure only withholds
                // that check's own points.
                breakdown.Add("[GATE] Mini-Tag CRC and Key ID repeat both mismatch - TR result rejected");
                score = 0;
            }

            result.Model = model;
            result.Score = score;
            result.ScoreBreakdown = breakdown;
            result.IsValid = score > 0;
            result.Description = BuildTRDescription(model);

            return result;
        }

        private string BuildTRDescription(TRModel model)
        {
            var sb = new StringBuilder();
            sb.Append($"TR – KeyID=0x{model.InternalTRKeyId:X8}, ");
            sb.Append($"KF=0x{model.KeyFunction:X2}, ");
            sb.Append($"ShortTitle='{model.ShortTitle}', ");
            sb.Append($"Edition='{model.Edition}', ");
            sb.Append($"Register=0x{model.Register:X8}, ");
            sb.Append($"Start={model.KeyEffectivityStartTimeFormatted}");
            return sb.ToString();
        }

        /// <summary>
        /// The two reserved values are checked first: 0xFFFFFFFF means immediate and 0 means
        /// operator controlled. Other values are seconds from 2000-01-01 00:00 UTC, so 86400 prints
        /// 2000-01-02 00:00:00.000 GMT. The invariant culture keeps the separators fixed whatever
        /// the machine locale.
        /// </summary>
        private static string FormatTRStartTime(uint startTime)
        {
            if (startTime == 0xFFFFFFFF)
                return "Immediate (0xFFFFFFFF)";
            if (startTime == 0x00000000)
                return "Operator Controlled (0x00000000)";

            var epoch2000 = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            return (epoch2000 + TimeSpan.FromSeconds(startTime)).ToString("yyyy-MM-dd HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture) + " GMT";
        }

        #endregion

        #region MIDS JTRS Parsing

        /// <summary>
        /// The decoder extracts the fields and checks the CRCs, and this method then copies the
        /// decoded control and extension fields into a flat MIDSJTRSModel. Only the first 103 bytes
        /// are read; any extra bytes just cost the 5 length points. The decoded tag object is also
        /// returned in MIDS_JTRSTag, so callers can reach fields that the model does not copy.
        /// </summary>
        public TagParseResult ParseMIDSJTRS(ReadOnlySpan<byte> data)
        {
            var result = new TagParseResult { TagName = "MIDS JTRS", ConsumedBytes = 103 };
            double score = 0;
            var breakdown = new List<string>();

            if (data.Length < 103)
            {
                result.ScoreBreakdown.Add("[0%] Data too short for MIDS JTRS");
                result.Score = 0;
                return result;
            }

            if (data.Length == 103) { score += 5; breakdown.Add("[+5%] Valid length (103 bytes)"); }
            else breakdown.Add($"[0%] Length mismatch (got {data.Length}, expected 103)");

            // Exactly 103 bytes are copied into an array for the decoder and CrcUtilities, and the
            // CRC ranges computed later refer to this copy.
            byte[] rawData = new byte[103];
            data.Slice(0, 103).CopyTo(rawData);

            var tag = _midsJtrsDecoder.Decode(rawData);
            var (crcOk, crcErr) = _midsJtrsDecoder.Verify(rawData);

            // Verify returns one pass/fail for both CRCs. The 25 points are therefore shown as two
            // 12.5 lines that are won or lost together.
            if (crcOk)
            {
                score += 25;
                breakdown.Add("[+12.5%] Control Tag CRC matches");
                breakdown.Add("[+12.5%] Overall Tag CRC matches");
            }
            else
            {
                breakdown.Add("[0%] Control Tag CRC mismatch");
                breakdown.Add("[0%] Overall Tag CRC mismatch");
                result.Warnings.Add("CRC validation failed: " + crcErr);
            }

            // The ID must be non-blank, and every character must be printable ASCII and a letter
            // or digit. The following block adds a warning that lists each failing character in
            // hex, so a space appears as 0x20.
            if (!string.IsNullOrWhiteSpace(tag.ControlTag.WaveformInstanceID) &&
                tag.ControlTag.WaveformInstanceID.All(c => c >= 0x20 && c <= 0x7E && char.IsLetterOrDigit(c)))
            {
                score += 10;
                breakdown.Add("[+10%] Valid WaveformInstanceID");
            }
            else
                breakdown.Add("[0%] Invalid or empty WaveformInstanceID");

            if (!string.IsNullOrWhiteSpace(tag.ControlTag.WaveformInstanceID))
            {
                var invalidChars = tag.ControlTag.WaveformInstanceID.Where(c => c < 0x20 || c > 0x7E || !char.IsLetterOrDigit(c)).ToList();
                if (invalidChars.Any())
                    result.Warnings.Add("WaveformInstanceID contains non-ASCII or non-alphanumeric characters: " +
                        string.Join(", ", invalidChars.Select(c => $"0x{(int)c:X2}")));
            }

            if (!string.IsNullOrWhiteSpace(tag.ExtensionTag.ShortTitle) &&
                tag.ExtensionTag.ShortTitle.All(c => char.IsLetterOrDigit(c) || char.IsWhiteSpace(c)))
            {
                score += 10;
                breakdown.Add("[+10%] Valid ShortTitle");
            }
            else
                breakdown.Add("[0%] Invalid or empty ShortTitle");

            // Edition points need format type 1, while the next check wants type 3. A single tag
            // can therefore earn at most one of these two awards.
            if (tag.ExtensionTag.SourceTagDataFormatType == 1 &&
                !string.IsNullOrWhiteSpace(tag.ExtensionTag.Edition) &&
                tag.ExtensionTag.Edition.All(c => char.IsLetterOrDigit(c) || char.IsWhiteSpace(c)))
            {
                score += 5;
                breakdown.Add("[+5%] Valid Edition");
            }
            else
                breakdown.Add("[0%] Invalid or empty Edition (or not DS-100-1 format)");

            if (tag.ExtensionTag.SourceTagDataFormatType == 3)
            {
                score += 10;
                breakdown.Add("[+10%] SourceTagDataFormat = 3 (MIDS JTRS)");
            }
            else
                breakdown.Add($"[0%] SourceTagDataFormat = {tag.ExtensionTag.SourceTagDataFormatType}, expected 3");

            // Each of the four spare fields that is non-zero takes 2.5 points off a base of 10.
            // Two non-zero fields give 5, and all four give 0, which falls to the else branch.
            int nonZero = 0;
            if (tag.ControlTag.Spare1 != 0) nonZero++;
            if (tag.ControlTag.Spare2 != 0) nonZero++;
            if (tag.ExtensionTag.Spare != 0) nonZero++;
            if (tag.ExtensionTag.Spare3 != 0) nonZero++;
            double sparePts = 10 - (nonZero * 2.5);
            if (sparePts > 0)
            {
                score += sparePts;
                breakdown.Add($"[+{sparePts:F1}%] Spare fields ({4 - nonZero}/4 zero)");
            }
            else
                breakdown.Add("[0%] Spare fields (all non-zero)");

            // KeySlotReferenceID arrives from the decoder as a string, and the model gets 0 when
            // it does not parse as an unsigned integer. The extension block's key ID goes into
            // InternalJTRSKeyIdRepeat for the repeat check below.
            var model = new MIDSJTRSModel
            {
                InternalJTRSKeyId = tag.ControlTag.InternalJTRSKeyID,
                KeyFunction = tag.ControlTag.KeyFunction,
                Classification = tag.ControlTag.Classification,
                Compartment = tag.ControlTag.Compartment,
                CEAAffiliation = tag.ControlTag.CEAAffiliation,
                WaveformAffiliation = tag.ControlTag.WaveformAffiliation,
                WaveformInstanceId = tag.ControlTag.WaveformInstanceID,
                KeySlotReferenceId = uint.TryParse(tag.ControlTag.KeySlotReferenceID, out uint keySlotVal) ? keySlotVal : 0,
                KeyEffectivityStartTime = tag.ControlTag.KeyEffectivity.StartTime,
                CryptoPeriod = tag.ControlTag.KeyEffectivity.CryptoPeriod,
                ControlMethod = tag.ControlTag.KeyEffectivity.ControlMethod,
                UpdateMethod = tag.ControlTag.UpdateMethod,
                UpdateRule = tag.ControlTag.UpdateRule,
                UpdateCount = tag.ControlTag.UpdateCount,
                ControlTagCrc = tag.ControlTag.ControlTagCRC,
                InternalJTRSKeyIdRepeat = tag.ExtensionTag.InternalJTRSKeyID,
                SourceTagDataFormat = tag.ExtensionTag.SourceTagDataFormatType,
                EcuKekId = tag.ExtensionTag.ECUKEKID,
                ShortTitle = tag.ExtensionTag.ShortTitle,
                Spare3 = tag.ExtensionTag.Spare3,
                Edition = tag.ExtensionTag.Edition,
                Register = tag.ExtensionTag.Register,
                SegmentNumber = tag.ExtensionTag.SegmentNumber,
                TextField = tag.ExtensionTag.TagDS1001TextField,
                OverallCrc = tag.ExtensionTag.OverallTagCRC,
            };

            if (model.InternalJTRSKeyId == model.InternalJTRSKeyIdRepeat)
            {
                score += 10;
                breakdown.Add("[+10%] Internal JTRS Key ID repeat matches");
            }
            else
            {
                breakdown.Add("[0%] Internal JTRS Key ID repeat mismatch");
                result.Warnings.Add($"MIDS JTRS Internal Key ID mismatch: 0x{model.InternalJTRSKeyId:X8} vs 0x{model.InternalJTRSKeyIdRepeat:X8}");
            }

            // Both ends of the range, 0 and 0xFFFFFFFF, score nothing here, although
            // FormatTRStartTime gives those same values special meanings for TR.
            if (model.KeyEffectivityStartTime > 0 && model.KeyEffectivityStartTime < 0xFFFFFFFF)
            {
                score += 10;
                breakdown.Add("[+10%] Valid effectivity time");
            }
            else
                breakdown.Add("[0%] Invalid effectivity time");

            // The gate recomputes the two CRCs separately instead of using Verify's combined flag.
            // It checks CRC-16 CCITT-FALSE over bytes 0-35 against the control tag CRC and CRC-32
            // over bytes 0-98 against the overall CRC, so each can pass or fail on its own.
            ushort calcCtrlCrc = CrcUtilities.CalculateCRC16CCITTFalse(rawData, 0, 36);
            bool miniCrcMatches = (calcCtrlCrc == tag.ControlTag.ControlTagCRC);

            uint calcOverallCrc = CrcUtilities.CalculateCRC32IEEE8023(rawData, 0, 99);
            bool overallMatches = (calcOverallCrc == tag.ExtensionTag.OverallTagCRC);

            // Rejection needs all three checks to fail; if any one passes, the points already
            // earned are kept.
            if (model.InternalJTRSKeyId != model.InternalJTRSKeyIdRepeat && !miniCrcMatches && !overallMatches)
            {
                breakdown.Add("[GATE] Key ID repeat and both CRCs mismatch - MIDS JTRS result rejected");
                score = 0;
            }

            result.Model = model;
            result.Score = score;
            result.ScoreBreakdown = breakdown;
            result.IsValid = score > 0;
            result.Description = BuildMIDSJTRSDescription(model);
            result.MIDS_JTRSTag = tag;

            return result;
        }

        private string BuildMIDSJTRSDescription(MIDSJTRSModel model)
        {
            var sb = new StringBuilder();
            sb.Append($"MIDS JTRS – KeyID=0x{model.InternalJTRSKeyId:X8}, ");
            sb.Append($"Waveform='{model.WaveformInstanceId}', ");
            sb.Append($"ShortTitle='{model.ShortTitle}', ");
            // Effectivity is printed as the raw second count, not converted to a calendar date.
            sb.Append($"Effectivity={model.KeyEffectivityStartTime}s since 2000-01-01Z");
            return sb.ToString();
        }

        #endregion

        #region IFF Parsing

        /// <summary>
        /// Layout of an IFF frame: a 2-byte FCI and a 2-byte DU length, then a 32-byte DS-100-1 tag
        /// at bytes 4-35. Bytes 36-41 hold KeyType, KEK location, month, day and a big-endian year.
        /// Key data starts at byte 42, an optional 16-byte text field follows the key, and a CRC-32
        /// sits right after the DU. DULength decides both the key length and where the CRC is read,
        /// and any FCI other than 0x01B0 zeroes the score.
        /// </summary>
        public TagParseResult ParseIFF(ReadOnlySpan<byte> data)
        {
            // ConsumedBytes is not set here; it is filled in near the end, once the end of the DU
            // is known.
            var result = new TagParseResult { TagName = "IFF" };
            double score = 0;
            var breakdown = new List<string>();

            // Forty-two bytes cover the header, the DS-100-1 tag and the six post-tag bytes, so
            // every fixed-offset read that follows stays in bounds.
            if (data.Length < 42)
            {
                result.ScoreBreakdown.Add("[0%] Data too short for IFF");
                result.Score = 0;
                return result;
            }

            var model = new IFFModel();
            int offset = 0;

            model.FCI = (ushort)((data[offset] << 8) | data[offset + 1]);
            offset += 2;

            // 432 in decimal is 0x01B0, the only FCI that is accepted.
            if (model.FCI == 432) { score += 10; breakdown.Add("[+10%] FCI = 0x01B0 (IFF)"); }
            else { breakdown.Add($"[0%] FCI = 0x{model.FCI:X4}, expected 0x01B0"); result.Warnings.Add($"IFF FCI is 0x{model.FCI:X4}, expected 0x01B0"); }

            model.DULength = (ushort)((data[offset] << 8) | data[offset + 1]);
            offset += 2;

            // An overlong DULength is only reported and parsing continues. The key-length and CRC
            // steps below each check the buffer length before reading.
            if (data.Length < 4 + model.DULength)
            {
                breakdown.Add($"[0%] DU Length ({model.DULength}) exceeds available data");
                result.Warnings.Add($"IFF DU Length ({model.DULength}) exceeds available data");
            }

            // DS-100-1
            if (data.Length >= 36)
            {
                // The 32-byte tag is copied into an array for the decoder. Its TextPresent flag
                // later decides whether 16 bytes of text follow the key.
                byte[] ds100_1Bytes = new byte[32];
                data.Slice(4, 32).CopyTo(ds100_1Bytes);
                model.DS100_1Tag = _ds100_1Decoder.Decode(ds100_1Bytes);
                result.DS100_1Tag = model.DS100_1Tag;

                var (crcOk, crcErr) = _ds100_1Decoder.Verify(ds100_1Bytes);
                if (crcOk) { score += 12.5; breakdown.Add("[+12.5%] Embedded DS-100-1 CRC matches"); }
                else { breakdown.Add("[0%] Embedded DS-100-1 CRC mismatch"); result.Warnings.Add("DS-100-1 validation failed: " + crcErr); }
            }
            else
            {
                model.DS100_1Tag = _ds100_1Decoder.Decode(new byte[32]);
                result.Warnings.Add("IFF payload too short to contain a DS-100-1 tag");
            }
            // The offset advances past the tag on both paths, leaving it at 36.
            offset += 32;

            // Post-tag fields
            model.KeyType = data[offset++];
            model.KEKLocation = data[offset++];
            model.Month = data[offset++];
            model.Day = data[offset++];
            model.Year = (ushort)((data[offset] << 8) | data[offset + 1]);
            offset += 2;

            if (model.KeyType >= 0 && model.KeyType <= 255) { score += 5; breakdown.Add("[+5%] Valid KeyType"); }
            else breakdown.Add("[0%] Invalid KeyType");

            int payloadStart = 4;
            // The key length is what remains of the DU after the tag (32) and the post-tag fields
            // (6), less 16 when text is present. For example, DULength 70 with text gives 70 - 38
            // - 16 = 16 key bytes at 42-57, with the text at 58-73.
            int keyLen = model.DULength - 32 - 6;
            if (model.DS100_1Tag.TextPresent) keyLen -= 16;

            // The key is extracted only if its length is positive and it fits in the buffer. A key
            // of 1 to 15 bytes is still kept but earns no points.
            if (keyLen > 0 && data.Length >= 42 + keyLen)
            {
                model.KeyData = data.Slice(42, keyLen).ToArray();
                if (keyLen >= 16) { score += 10; breakdown.Add("[+10%] Valid key data (>= 16 bytes)"); }
                else breakdown.Add($"[0%] Key data too short ({keyLen} bytes)");
            }
            else breakdown.Add("[0%] No key data (or DU length exceeds buffer)");

            // The text sits directly after the key. When keyLen is 0, the text starts at byte 42.
            if (model.DS100_1Tag.TextPresent && keyLen >= 0 && data.Length >= 42 + keyLen + 16)
                model.TextField = Encoding.ASCII.GetString(data.Slice(42 + keyLen, 16)).TrimEnd('\0');

            // The text earns points only when it is non-blank and made purely of letters or
            // digits.
            if (!string.IsNullOrWhiteSpace(model.TextField) && model.TextField.All(char.IsLetterOrDigit))
            {
                score += 15;
                breakdown.Add("[+15%] Valid TextField");
            }
            else breakdown.Add("[0%] Invalid or empty TextField");

            // The date fields are only range-checked and no DateTime is built, so day 31 with
            // month 2 still passes.
            if (model.Month >= 1 && model.Month <= 12 && model.Day >= 1 && model.Day <= 31 && model.Year >= 1980 && model.Year <= 2079)
            {
                score += 10;
                breakdown.Add("[+10%] Valid date");
            }
            else breakdown.Add("[0%] Invalid date");

            // The CRC follows the DU. With DULength 70 it sits at bytes 74-77 and covers bytes
            // 0-73, and ConsumedBytes becomes 78.
            int afterDuOffset = payloadStart + model.DULength;
            if (data.Length >= afterDuOffset + 4)
            {
                uint crc = (uint)((data[afterDuOffset] << 24) | (data[afterDuOffset + 1] << 16) | (data[afterDuOffset + 2] << 8) | data[afterDuOffset + 3]);
                // The whole span is copied so that CrcUtilities can take an array, but only bytes
                // up to the end of the DU are hashed.
                uint calcCrc = CrcUtilities.CalculateCRC32IEEE8023(data.ToArray(), 0, afterDuOffset);
                if (crc == calcCrc)
                {
                    score += 12.5;
                    breakdown.Add("[+12.5%] Overall CRC matches");
                    model.OverallCrc = crc;
                    result.ConsumedBytes = afterDuOffset + 4;
                }
                else
                {
                    breakdown.Add("[0%] Overall CRC mismatch");
                    result.Warnings.Add($"IFF Overall CRC mismatch: stored=0x{crc:X8}, calculated=0x{calcCrc:X8}");
                    result.ConsumedBytes = afterDuOffset + 4;
                }
            }
            else
            {
                // When there is no room for a CRC, consumption stops at the end of the DU and the
                // CRC points are not awarded.
                result.ConsumedBytes = afterDuOffset;
            }

            // The early return guarantees at least 42 bytes here, so only the 2000-byte upper
            // bound can decide this check.
            if (data.Length >= 42 && data.Length <= 2000)
            {
                score += 5;
                breakdown.Add("[+5%] Valid length range");
            }
            else breakdown.Add("[0%] Invalid length");

            // The gate looks at the FCI alone; the DS-100-1 and CRC results never cause rejection.
            if (model.FCI != 432)
            {
                breakdown.Add("[GATE] FCI is not 0x01B0 - IFF result rejected");
                score = 0;
            }

            result.Model = model;
            result.Score = score;
            result.ScoreBreakdown = breakdown;
            result.IsValid = score > 0;
            result.Description = BuildIFFDescription(model);

            return result;
        }

        /// <summary>
        /// The key length falls back to 0 when no key was extracted, and the text is appended only
        /// when it is non-empty.
        /// </summary>
        private string BuildIFFDescription(IFFModel model)
        {
            var sb = new StringBuilder();
            sb.Append($"IFF – KeyType=0x{model.KeyType:X2}, ");
            sb.Append($"KEKLoc={model.KEKLocation}, ");
            sb.Append($"Date={model.Year:0000}-{model.Month:D2}-{model.Day:D2}, ");
            sb.Append($"KeyLen={model.KeyData?.Length ?? 0}B");
            if (!string.IsNullOrEmpty(model.TextField))
                sb.Append($", Text='{model.TextField}'");
            return sb.ToString();
        }

        #endregion

        #region Composite JMPS Parsing

        /// <summary>
        /// Layout: a 16-byte JMPS header, a 32-byte DS-100-1 tag at bytes 16-47, and key data from
        /// byte 48 to the end. When hasText is true, the last 16 bytes are taken as text instead of
        /// key. The caller's hasText flag, not the decoded TextIndicatorBit119, decides this split.
        /// The whole buffer is reported as consumed.
        /// </summary>
        public TagParseResult ParseCompositeJMPS(ReadOnlySpan<byte> data, bool hasText)
        {
            var result = new TagParseResult { TagName = "JMPS + DS-100-1" };
            double score = 0;
            var breakdown = new List<string>();

            if (data.Length < 48)
            {
                result.ScoreBreakdown.Add("[0%] Data too short for Composite JMPS");
                result.Score = 0;
                return result;
            }

            var model = new CompositeJMPSModel();
            // ParseJMPS on exactly 16 bytes always earns its length points, so its score is 0 only
            // when its equipment-ID gate fires and is at most 85 otherwise. Weighted by 0.267,
            // that gives at most about 22.7 points here.
            var jmpsResult = ParseJMPS(data.Slice(0, 16));
            double jmpsWeighted = jmpsResult.Score * 0.267;
            score += jmpsWeighted;
            breakdown.Add($"[+{jmpsWeighted:F1}%] JMPS portion");

            // Propagate JMPS warnings into composite result
            foreach (string w in jmpsResult.Warnings)
                result.Warnings.Add(w);

            // Only the warnings are copied across; the JMPS breakdown lines stay in jmpsResult.
            // The fallback model keeps the description builder from reading through a null JMPS.
            model.JMPS = jmpsResult.Model as JMPSModel ?? new JMPSModel();

            byte[] ds100_1Bytes = new byte[32];
            data.Slice(16, 32).CopyTo(ds100_1Bytes);
            model.DS100_1Tag = _ds100_1Decoder.Decode(ds100_1Bytes);
            result.DS100_1Tag = model.DS100_1Tag;

            // Unlike in ParseMIDSJTRS, the single Verify flag here is worth one 25-point line.
            var (crcOk, crcErr) = _ds100_1Decoder.Verify(ds100_1Bytes);
            if (crcOk) { score += 25; breakdown.Add("[+25%] DS-100-1 CRC matches"); }
            else { breakdown.Add("[0%] DS-100-1 CRC mismatch"); result.Warnings.Add("DS-100-1 validation failed: " + crcErr); }

            if (model.DS100_1Tag.FormatType) { score += 10; breakdown.Add("[+10%] DS-100-1 FormatType = 1"); }
            else breakdown.Add($"[0%] DS-100-1 FormatType = {model.DS100_1Tag.FormatType}, expected true");

            if (model.DS100_1Tag.TextIndicatorBit119) { score += 10; breakdown.Add("[+10%] DS-100-1 TextIndicator = 1"); }
            else breakdown.Add("[0%] DS-100-1 TextIndicator = 0, expected 1");

            if (!string.IsNullOrWhiteSpace(model.DS100_1Tag.ShortTitle) &&
                model.DS100_1Tag.ShortTitle.All(c => char.IsLetterOrDigit(c) || char.IsWhiteSpace(c)))
            { score += 10; breakdown.Add("[+10%] DS-100-1 Valid ShortTitle"); }
            else breakdown.Add("[0%] Invalid or empty ShortTitle");

            if (!string.IsNullOrWhiteSpace(model.DS100_1Tag.Edition) &&
                model.DS100_1Tag.Edition.All(c => char.IsLetterOrDigit(c) || char.IsWhiteSpace(c)))
            { score += 10; breakdown.Add("[+10%] DS-100-1 Valid Edition"); }
            else breakdown.Add("[0%] Invalid or empty Edition");

            // The key is whatever follows the two tags, less 16 bytes when there is text. An
            // 80-byte buffer with text gives 80 - 48 - 16 = 16 key bytes at 48-63, with the text
            // at 64-79.
            int keyLen = data.Length - 16 - 32;
            if (hasText) keyLen -= 16;
            if (keyLen > 0)
            {
                model.KeyData = data.Slice(48, keyLen).ToArray();
                if (keyLen >= 16) { score += 10; breakdown.Add("[+10%] Valid key data (>= 16 bytes)"); }
                else breakdown.Add($"[0%] Key data too short ({keyLen} bytes)");
            }
            else breakdown.Add("[0%] No key data");

            if (data.Length >= 48) { score += 5; breakdown.Add("[+5%] Valid length (>= 48 bytes)"); }
            else breakdown.Add("[0%] Invalid length");

            // The composite is rejected when the JMPS portion scored 0, meaning its equipment ID
            // was invalid. The DS-100-1 points cannot save it on their own.
            if (jmpsResult.Score <= 0)
            {
                breakdown.Add("[GATE] JMPS portion invalid - composite result rejected");
                score = 0;
            }

            // With hasText, 48 + keyLen + 16 equals the buffer length, so the text comes from the
            // final 16 bytes. It is read after scoring and does not change the score.
            if (hasText && data.Length >= 48 + keyLen + 16)
                model.TextField = Encoding.ASCII.GetString(data.Slice(48 + keyLen, 16)).TrimEnd('\0');

            result.ConsumedBytes = data.Length;
            result.Model = model;
            result.Score = score;
            result.ScoreBreakdown = breakdown;
            result.IsValid = score > 0;
            result.Description = BuildCompositeJMPSDescription(model);

            return result;
        }

        /// <summary>
        /// The JMPS fields come from the nested model, followed by the key length and any text. The
        /// date warning uses the JMPS portion's own ExpirationBeforeEffectivity flag.
        /// </summary>
        private string BuildCompositeJMPSDescription(CompositeJMPSModel model)
        {
            var sb = new StringBuilder();
            sb.Append($"JMPS + DS-100-1 – ");
            sb.Append($"Equip=0x{model.JMPS.EquipmentId:X2} ({model.JMPS.EquipmentName}), ");
            sb.Append($"Loc='{model.JMPS.LocationName}', ");
            sb.Append($"Eff={model.JMPS.EffectivityYear:0000}-{model.JMPS.EffectivityMonth:D2}-{model.JMPS.EffectivityDay:D2}, ");
            sb.Append($"Exp={model.JMPS.ExpirationYear:0000}-{model.JMPS.ExpirationMonth:D2}-{model.JMPS.ExpirationDay:D2}, ");
            sb.Append($"KeyLen={model.KeyData?.Length ?? 0}B");
            if (!string.IsNullOrEmpty(model.TextField))
                sb.Append($", Text='{model.TextField}'");
            if (model.JMPS.ExpirationBeforeEffectivity)
                sb.Append(" ⚠ Expiration < Effectivity");
            return sb.ToString();
        }

        #endregion
    }
}
