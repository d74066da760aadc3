using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using ReceivedKeyProcessorApp.Contracts.Services;
using ReceivedKeyProcessorApp.Models;

namespace ReceivedKeyProcessorApp.Services
{
    /// <summary>
    /// Splits an 8727 file into its FDUs (FCI(2) + length(2) + data, both big-endian) and decodes
    /// each: file headers, key data with its DS-100-1 or other binary tag, and command FDUs. Also
    /// reads raw binary tag files and compares two files FDU by FDU.
    /// </summary>
    public class FDUViewerService : IFDUViewerService
    {
        /// <summary>
        /// The FDUs the project writes: 0x01xx is the fill form and 0x02xx the issue form; 0x03FF
        /// carries a command (CT3 messages among them).
        /// </summary>
        private static readonly Dictionary<ushort, string> FduNames = new()
        {
            [0x0190] = "File Header (Fill)",
            [0x0290] = "File Header (Issue)",
            [0x01B0] = "Key Data (Fill)",
            [0x02B0] = "Key Data (Issue)",
            [0x0198] = "End of File (Fill)",
            [0x0298] = "End of File (Issue)",
            [0x03FF] = "Command",
        };

        private const int Ds100TagLength = 32;
        private const int TextIdLength = 16;

        private readonly BinaryTagDetectionEngine _detectionEngine;
        private readonly DS100_1_TagDecoder _ds100Decoder = new();

        public FDUViewerService(BinaryTagDetectionEngine detectionEngine)
        {
            _detectionEngine = detectionEngine;
        }

        public async Task<List<FDU>> Parse8727FileAsync(string filePath)
        {
            var data = await File.ReadAllBytesAsync(filePath);
            var fdus = new List<FDU>();
            int offset = 0;
            while (offset < data.Length)
            {
                if (offset + 4 > data.Length)
                {
                    var tail = new FDU { Offset = offset, FCIName = "Truncated", Data = data[offset..] };
                    tail.Errors.Add($"Truncated FDU header: {data.Length - offset} bytes left, 4 needed");
                    fdus.Add(tail);
                    break;
                }

                ushort fci = (ushort)((data[offset] << 8) | data[offset + 1]);
                int length = (data[offset + 2] << 8) | data[offset + 3];
                int available = Math.Min(length, data.Length - offset - 4);
                var fdu = new FDU
                {
                    Offset = offset,
                    FCI = fci,
                    FCIName = GetFDUName(fci),
                    Length = length,
                    Data = data[(offset + 4)..(offset + 4 + available)],
                };
                if (available < length)
                    fdu.Errors.Add($"Truncated FDU: the length field gives {length} bytes, the file holds {available}");

                try
                {
                    DecodeFdu(fdu);
                }
                catch (Exception ex)
                {
                    fdu.Errors.Add("Decode failed: " + ex.Message);
                }
                fdus.Add(fdu);
                offset += 4 + available;
            }
            return fdus;
        }

        public async Task<bool> HasClean8727StructureAsync(string filePath)
        {
            var data = await File.ReadAllBytesAsync(filePath);
            int offset = 0;
            // Every FDU has a known FCI and the last one ends at the end of the file or runs past
            // it (a truncated FDU, which Parse8727FileAsync reports).
            while (offset + 4 <= data.Length)
            {
                ushort fci = (ushort)((data[offset] << 8) | data[offset + 1]);
                if (!FduNames.ContainsKey(fci))
                    return false;
                offset += 4 + ((data[offset + 2] << 8) | data[offset + 3]);
            }
            return data.Length > 0 && offset >= data.Length;
        }

        public async Task<List<FDU>> ParseRawBinaryTagFileAsync(string filePath)
        {
            var data = await File.ReadAllBytesAsync(filePath);
            var fdu = new FDU { Offset = 0, Length = data.Length, FCIName = "Raw Binary Tag", Data = data };
            ApplyTagResult(fdu, _detectionEngine.DetectAndParse(data));
            return new List<FDU> { fdu };
        }

        public async Task<FDUComparisonResult> CompareFilesAsync(string filePath1, string filePath2)
        {
            var pairs = await CompareFilesWithAlignmentAsync(filePath1, filePath2);
            return new FDUComparisonResult
            {
                FDUCount1 = pairs.Count(p => p.FDU1 != null),
                FDUCount2 = pairs.Count(p => p.FDU2 != null),
                Differences = pairs.Where(p => p.Status != ComparisonStatus.Match).ToList(),
            };
        }

        /// <summary>
        /// Pairs the FDUs by position: a pair matches when FCI and data are equal.
        /// </summary>
        public async Task<List<AlignedFDUPair>> CompareFilesWithAlignmentAsync(string filePath1, string filePath2)
        {
            var fdus1 = await ParseFileAsync(filePath1);
            var fdus2 = await ParseFileAsync(filePath2);
            var pairs = new List<AlignedFDUPair>();
            for (int i = 0; i < Math.Max(fdus1.Count, fdus2.Count); i++)
            {
                var pair = new AlignedFDUPair
                {
                    Index = i + 1,
                    FDU1 = i < fdus1.Count ? fdus1[i] : null,
                    FDU2 = i < fdus2.Count ? fdus2[i] : null,
                };
                if (pair.FDU1 == null)
                    pair.Status = ComparisonStatus.Added;
                else if (pair.FDU2 == null)
                    pair.Status = ComparisonStatus.Removed;
                else if (pair.FDU1.FCI == pair.FDU2.FCI && pair.FDU1.Data.SequenceEqual(pair.FDU2.Data))
                    pair.Status = ComparisonStatus.Match;
                else
                    pair.Status = ComparisonStatus.Difference;
                pairs.Add(pair);
            }
            return pairs;
        }

        /// <summary>
        /// An 8727 file is split into FDUs; any other file is read as one raw binary tag.
        /// </summary>
        private async Task<List<FDU>> ParseFileAsync(string filePath)
            => await HasClean8727StructureAsync(filePath)
                ? await Parse8727FileAsync(filePath)
                : await ParseRawBinaryTagFileAsync(filePath);

        public string GetFDUName(ushort fci)
            => FduNames.TryGetValue(fci, out var name) ? name : $"Unknown (0x{fci:X4})";

        /// <summary>
        /// True when the first 32 bytes carry a DS-100-1 tag whose CRC-8 matches, the same gate
        /// BinaryTagDetectionEngine puts on a DS-100-1 tag.
        /// </summary>
        public bool HasDS100_1Tag(byte[] data)
            => data != null && data.Length >= Ds100TagLength && _ds100Decoder.VerifyCrc8Only(data[..Ds100TagLength]);

        public DS100_1_Tag ParseDS100_1Tag(byte[] tagBytes) => _ds100Decoder.Decode(tagBytes);

        public (bool isValid, string? errorMessage) ValidateDS100_1Tag(byte[] tagBytes)
        {
            var (isValid, message) = _ds100Decoder.Verify(tagBytes);
            return (isValid, isValid ? null : message.Trim());
        }

        /// <summary>
        /// When the DS-100-1 tag flags text, the text ID is the last 16 bytes, after the key, as
        /// BinaryTagParser reads the text of the IFF and JMPS layouts.
        /// </summary>
        public string? ExtractTextID(byte[] data, bool hasDS100_1Tag)
        {
            if (!HasText(data, hasDS100_1Tag))
                return null;
            return Encoding.ASCII.GetString(data, data.Length - TextIdLength, TextIdLength).TrimEnd('\0', ' ');
        }

        /// <summary>
        /// The bytes between the DS-100-1 tag and the text ID; without a tag, all of the data.
        /// </summary>
        public byte[]? ExtractKeyMaterial(byte[] data, bool hasDS100_1Tag)
        {
            if (!hasDS100_1Tag)
                return data;
            int end = data.Length - (HasText(data, hasDS100_1Tag) ? TextIdLength : 0);
            return end > Ds100TagLength ? data[Ds100TagLength..end] : null;
        }

        private bool HasText(byte[] data, bool hasDS100_1Tag)
            => hasDS100_1Tag && data.Length >= Ds100TagLength + TextIdLength
               && ParseDS100_1Tag(data[..Ds100TagLength]).TextPresent;

        private void DecodeFdu(FDU fdu)
        {
            switch (fdu.FCI & 0xFF)
            {
                case 0x90:
                    fdu.FileHeader = ParseFileHeader(fdu);
                    break;
                case 0xB0:
                    DecodeKeyData(fdu);
                    break;
                case 0xFF:
                    fdu.Command = CommandFDUParser.Parse(fdu.Data);
                    if (fdu.Command != null)
                        fdu.Warnings.AddRange(fdu.Command.Warnings);
                    break;
            }
        }

        /// <summary>
        /// Path length and path, name length and name, file type, encryption flag, TrKEK
        /// identifier(16), the layout the database export writes.
        /// </summary>
        private static FDUFileHeader? ParseFileHeader(FDU fdu)
        {
            var d = fdu.Data;
            var header = new FDUFileHeader();
            int o = 0;
            if (d.Length < 1 || d.Length < 1 + d[0] + 1)
            {
                fdu.Errors.Add("File header too short for its path and name lengths");
                return null;
            }
            header.PathLength = d[o++];
            header.Path = Encoding.ASCII.GetString(d, o, header.PathLength);
            o += header.PathLength;
            header.NameLength = d[o++];
            if (d.Length < o + header.NameLength + 2 + 16)
            {
                fdu.Errors.Add($"File header too short: {d.Length} bytes, {o + header.NameLength + 2 + 16} needed");
                return null;
            }
            header.Name = Encoding.ASCII.GetString(d, o, header.NameLength);
            o += header.NameLength;
            header.FileType = d[o++];
            header.EncryptionFlag = d[o++];
            header.TrKEKIdentifier = d[o..(o + 16)];
            return header;
        }

        private void DecodeKeyData(FDU fdu)
        {
            fdu.HasDS100_1Tag = HasDS100_1Tag(fdu.Data);
            if (!fdu.HasDS100_1Tag)
            {
                // Other tag layouts (MIDS JTRS, TR, JMPS, IFF) are scored by the detection engine.
                ApplyTagResult(fdu, _detectionEngine.DetectAndParse(fdu.Data));
                return;
            }

            var tagBytes = fdu.Data[..Ds100TagLength];
            fdu.DS100_1Tag = ParseDS100_1Tag(tagBytes);
            var (isValid, errorMessage) = ValidateDS100_1Tag(tagBytes);
            if (!isValid)
                fdu.Warnings.Add("DS-100-1 tag: " + errorMessage);
            fdu.TextID = ExtractTextID(fdu.Data, true);
            fdu.KeyMaterial = ExtractKeyMaterial(fdu.Data, true);
        }

        /// <summary>
        /// Copies what the detection engine found onto the FDU. The key is the model's key data
        /// where the layout has one, all of the data for an untagged key, and otherwise the bytes
        /// after the tag.
        /// </summary>
        private static void ApplyTagResult(FDU fdu, TagParseResult result)
        {
            fdu.BinaryTagType = result.TagName;
            fdu.BinaryTagDescription = result.Description;
            fdu.Warnings.AddRange(result.Warnings);
            if (result.DS100_1Tag != null)
            {
                fdu.HasDS100_1Tag = true;
                fdu.DS100_1Tag = result.DS100_1Tag;
            }
            if (result.MIDS_JTRSTag != null)
            {
                fdu.HasMIDS_JTRSTag = true;
                fdu.MIDS_JTRSTag = result.MIDS_JTRSTag;
            }
            if (result.Model is TRModel tr)
            {
                fdu.HasTRTag = true;
                fdu.TRTag = tr;
            }

            switch (result.Model)
            {
                case IFFModel iff:
                    fdu.KeyMaterial = iff.KeyData;
                    fdu.TextID = iff.TextField;
                    break;
                case CompositeJMPSModel composite:
                    fdu.KeyMaterial = composite.KeyData;
                    fdu.TextID = composite.TextField;
                    break;
                case null:
                    fdu.KeyMaterial = fdu.Data;
                    break;
                default:
                    fdu.KeyMaterial = fdu.Data.Length > result.ConsumedBytes ? fdu.Data[result.ConsumedBytes..] : null;
                    break;
            }
        }
    }
}
