using System.IO;
using System.Text.RegularExpressions;
using Microsoft.EntityFrameworkCore;
using ReceivedKeyProcessorApp.Domain.Models;
using ReceivedKeyProcessorApp.Infrastructure.Data;

namespace ReceivedKeyProcessorApp.Services;

/// <summary>
/// Parser and importer for ICD-GPS-723 SGMP key folders (IDENT.DAT + SGMPnnnnn.DAT).
///
/// Maps to the domain model as follows (this is the important design decision):
///   IDENT.DAT  -> one ShortTitle with one Edition. MaterialType = KeyMaterial (2).
///                The whole monthly-key folder is treated as a single ShortTitle/Edition;
///                the only new entities the importer has to create are a ShortTitle and one
///                Edition if the short title or edition does not already exist in the DB.
///   SGMPnnnnn.DAT records -> Segments. Each “monthly key record” (458 bytes, contains the
///                set of monthly keys needed for that month) is one Segment: SegmentName
///                carries the label "SGMP nnnnn Mx", EncryptedKey carries the 458 raw bytes
///                Base64-encoded, EncryptedKeySize carries 458, KeyType 6 (alphanumeric),
///                KeySource 0 ("NOT ENCRYPTED"), EncryptionType 0 ("NONE"). The 11 packets
///                inside each record (9 keys + 2 signature packets) are NOT broken out into
///                separate Segment rows - the whole record lives in one Segment, which keeps
///                import simple and reversible.
///
/// Re-run safety: the importer looks up the short title by NationalShortTitle and the
/// edition by EditionName under it, creating the ShortTitle and/or Edition only if not
/// already present. Within an existing Edition it matches Segments by Number, adding the
/// missing ones and updating those whose key data changed, so re-importing the same folder
/// does not duplicate segments.
/// </summary>
public static class SgmpImportService
{
    /// <summary>Human-readable name for a key packet type, or "Unknown".</summary>
    public static string TypeName(SgmpKeyPacketType type) =>
        TypeNames.TryGetValue(type, out var name) ? name : "Unknown";

    /// <summary>Parse IDENT.DAT (three CRLF-terminated records followed by a 4-byte checkword and CRLF).</summary>
    public static SgmpIdentInfo ParseIdentFile(byte[] data)
    {
        var info = new SgmpIdentInfo();

        // Records are terminated by CRLF. SHORT TITLE/EDITION/CLASSIFICATION are
        // variable-length; the checkword bytes are taken from the raw data.
        string text = System.Text.Encoding.ASCII.GetString(data);
        // A final CRLF leaves an empty last element, so four CRLF-terminated records split into
        // five strings. That is why the check below asks for at least five.
        string[] lines = text.Split("\r\n");
        if (lines.Length < 5)
            throw new InvalidDataException($"IDENT.DAT must contain 4 CRLF-separated records (found {lines.Length - 1}).");
        string shortTitleLine = lines[0];
        string editionLine = lines[1];
        string classificationLine = lines[2];
        string checkwordLine = lines[3];

        // Each record must start with its label; the value follows it.
        if (!shortTitleLine.StartsWith("SHORT TITLE:"))
            throw new InvalidDataException($"IDENT.DAT record 1 must start with 'SHORT TITLE:' (found '{shortTitleLine.Substring(0, Math.Min(20, shortTitleLine.Length))}').");
        if (!editionLine.StartsWith("EDITION:"))
            throw new InvalidDataException("IDENT.DAT record 2 must start with 'EDITION:'.");
        if (!classificationLine.StartsWith("CLASSIFICATION:"))
            throw new InvalidDataException("IDENT.DAT record 3 must start with 'CLASSIFICATION:'.");
        // The checkword is binary, so it is read as the text between the third and fourth CRLF and
        // must come out as exactly four characters.
        if (checkwordLine.Length != 4)
            throw new InvalidDataException($"IDENT.DAT record 4 must be a 4-byte binary checkword (found {checkwordLine.Length} bytes).");

        info.ShortTitle = shortTitleLine.Substring("SHORT TITLE:".Length).Trim();
        info.Edition = editionLine.Substring("EDITION:".Length).Trim();
        info.Classification = classificationLine.Substring("CLASSIFICATION:".Length).Trim();

        // The IDENT checksum covers the three records AND their terminating CRLFs.
        int recordsLength = shortTitleLine.Length + 2 + editionLine.Length + 2 + classificationLine.Length + 2;
        var recordsSpan = new byte[recordsLength];
        Array.Copy(data, recordsSpan, recordsLength);
        uint calculated = CrcUtilities.CalculateEkms304Crc32(recordsSpan, 0, recordsSpan.Length);

        // On-wire word is big-endian, same convention as the SGMP key records.
        var checkWord = new byte[4];
        for (int i = 0; i < 4; i++)
            checkWord[i] = data[recordsLength + i];
        // Reversing the four bytes before BitConverter reads them gives a big-endian value on a
        // little-endian host; stored bytes 12 34 56 78 compare as 0x12345678.
        uint stored = BitConverter.ToUInt32(checkWord.Reverse().ToArray(), 0);
        info.ChecksumValid = calculated == stored;
        info.ChecksumHex = string.Concat(checkWord.Select(b => b.ToString("x2")));

        DecodeShortTitle(info);

        return info;
    }

    // Short title format: <releasability>K<usage><format> <primary/backup><media code><CNET id>.
    // The fields are positional, so they can be split apart without any knowledge of
    // the label's exact format.
    private static void DecodeShortTitle(SgmpIdentInfo info)
    {
        string raw = info.ShortTitle;
        if (string.IsNullOrEmpty(raw)) return;

        int space = raw.IndexOf(' ');
        // A space at position 0 or no space at all makes the whole string the label and leaves the
        // rest empty.
        string label = space > 0 ? raw.Substring(0, space) : raw;
        string rest = space > 0 ? raw.Substring(space + 1) : "";

        int kIndex = label.IndexOf('K');
        // Decoding needs at least one releasability character before 'K' and two characters after
        // it. Otherwise the fields stay unset.
        if (kIndex > 0 && label.Length >= kIndex + 3)
        {
            info.Releasability = label.Substring(0, kIndex);
            info.KeyUsage = label.Substring(kIndex + 1, 1);
            info.KeyFormat = label.Substring(kIndex + 2, 1);
        }

        // Nine characters are needed for these fields. For a rest of "P00100015" this gives "P",
        // "001" and "00015".
        if (rest.Length >= 9)
        {
            info.PrimaryBackup = rest.Substring(0, 1);
            info.MediaCode = rest.Substring(1, 3);
            info.CnetId = rest.Substring(4, 5);
        }
    }

    /// <summary>Parse one 458-byte monthly-key record (14-byte label + 11 packets of 40 bytes (9 keys + 2 signatures) + 4-byte checksum).</summary>
    public static SgmpMonthlyRecord ParseMonthlyRecord(byte[] data, int offset, int recordIndex)
    {
        var record = new SgmpMonthlyRecord { RecordIndex = recordIndex };

        record.Raw = new byte[SgmpMonthlyRecord.RecordLength];
        Array.Copy(data, offset, record.Raw, 0, SgmpMonthlyRecord.RecordLength);

        // Record 14-byte LABEL: "SGMP", a blank, the 5-digit CNET id, a blank, the month
        // designator ("M1", "M2", "M3") and a trailing blank, e.g. "SGMP 00015 M2 ".
        string label = System.Text.Encoding.ASCII.GetString(record.Raw, 0, SgmpMonthlyRecord.LabelSize);
        record.Label = label;

        var labelMatch = Regex.Match(
            label,
            @"^SGMP (\d{5}) (M[0-9]{1}) $");
        if (!labelMatch.Success)
            throw new InvalidDataException($"SGMP record {recordIndex} label does not match 'SGMP <5-digit CNET> M<n> ' (found '{label.Replace(" ", "b")}').");
        record.CnetId = labelMatch.Groups[1].Value;
        record.MonthDesignator = labelMatch.Groups[2].Value;

        // PacketIndex is 1-based, 1..11, so signature packets carry 10 and 11 in error messages.
        int recordNumber = 1;

        for (int i = 0; i < 11; i++)
        {
            // Packets are 40 bytes each and start after the 14-byte label. Packet 11 (i = 10) sits
            // at 414..453, which leaves bytes 454..457 for the checksum.
            int packetOffset = SgmpMonthlyRecord.LabelSize + i * 40;
            var packet = new SgmpKeyPacket
            {
                PacketIndex = recordNumber,
                Raw = new byte[40]
            };
            Array.Copy(record.Raw, packetOffset, packet.Raw, 0, 40);
            packet.HeaderWord = new byte[4];
            Array.Copy(packet.Raw, packet.HeaderWord, 4);
            // The type code is the upper six bits of byte 4 and the usage subfield is the lower
            // two. A byte of 0x84 gives 0x84 >> 2 = 33 (Btek1) with usage 0.
            packet.TypeCode = (packet.Raw[4] >> 2) & 0x3F;
            packet.UsageSubfield = packet.Raw[4] & 0x03;
            packet.Type = TypeCodeMap.TryGetValue(packet.TypeCode, out var type) ? type : SgmpKeyPacketType.Unknown;
            packet.KeyData = new byte[35];
            Array.Copy(packet.Raw, 5, packet.KeyData, 0, 35);

            // The first nine packets are key packets and the last two are signature packets. Only
            // the position decides this; the type code does not.
            if (i < SgmpMonthlyRecord.KeyPacketCount)
                record.KeyPackets.Add(packet);
            else
                record.SignaturePackets.Add(packet);
            recordNumber++;
        }

        // The checksum covers the label and all eleven packets, bytes 0..453. A mismatch is only
        // recorded in ChecksumValid and is not thrown.
        uint calculated = CrcUtilities.CalculateEkms304Crc32(record.Raw, 0, 454);
        var storedSpan = new byte[4];
        Array.Copy(record.Raw, 454, storedSpan, 0, 4);
        uint storedValue = BitConverter.ToUInt32(storedSpan.Reverse().ToArray(), 0);
        record.ChecksumValid = storedValue == calculated;
        record.ChecksumHex = string.Concat(storedSpan.Select(b => b.ToString("x2")));

        return record;
    }

    /// <summary>Parse one SGMP file (1 or more 458-byte monthly key records).</summary>
    public static SgmpFileParseResult ParseSgmpFile(string fileName, byte[] data)
    {
        var result = new SgmpFileParseResult { FileName = fileName };

        // An empty file is rejected as well, and so is any length that would leave a partial
        // record. A 916-byte file holds two records, which is accepted here and reported further
        // down.
        if (data.Length == 0 || data.Length % SgmpMonthlyRecord.RecordLength != 0)
        {
            result.Errors.Add($"{fileName}: length {data.Length} is not a multiple of the {SgmpMonthlyRecord.RecordLength}-byte SGMP record size.");
            return result;
        }

        int totalRecords = data.Length / SgmpMonthlyRecord.RecordLength;

        for (int i = 0; i < totalRecords; i++)
        {
            try
            {
                // Record indices are 1-based. A record with a bad label adds an error and is left
                // out, but the other records in the file are still kept.
                result.Records.Add(ParseMonthlyRecord(data, i * SgmpMonthlyRecord.RecordLength, i + 1));
            }
            catch (InvalidDataException ex)
            {
                result.Errors.Add(ex.Message);
            }
        }

        // A record count other than three is reported as an error, but the parsed records are
        // kept.
        if (totalRecords != 3)
            result.Errors.Add($"{fileName}: contains {totalRecords} record(s); the ICD specifies 3 monthly SGMPs per file.");

        foreach (var record in result.Records)
        {
            // The loop is bounded by both lists, so a short packet list is compared only as far as
            // it goes. Each position must hold the type listed at the same index of
            // ExpectedKeyOrder.
            for (int i = 0; i < record.KeyPackets.Count && i < SgmpMonthlyRecord.ExpectedKeyOrder.Length; i++)
            {
                if (record.KeyPackets[i].Type != SgmpMonthlyRecord.ExpectedKeyOrder[i])
                    result.Errors.Add($"{fileName} {record.MonthDesignator}: key packet {i + 1} is {TypeName(record.KeyPackets[i].Type)}, expected {TypeName(SgmpMonthlyRecord.ExpectedKeyOrder[i])}.");
            }
            foreach (var signature in record.SignaturePackets)
            {
                if (signature.Type != SgmpKeyPacketType.SgmpSignature)
                    result.Errors.Add($"{fileName} {record.MonthDesignator}: signature packet {signature.PacketIndex} is {TypeName(signature.Type)}, expected {TypeName(SgmpKeyPacketType.SgmpSignature)}.");
            }
        }

        return result;
    }

    /// <summary>Parse an SGMP folder: IDENT.DAT + every SGMPnnnnn.DAT file in the folder.</summary>
    public static SgmpFolderParseResult ParseFolder(string folderPath)
    {
        var result = new SgmpFolderParseResult { FolderPath = folderPath };

        if (!Directory.Exists(folderPath))
        {
            result.Errors.Add("Folder not found: " + folderPath);
            return result;
        }

        string identPath = Path.Combine(folderPath, IdentFileName);
        if (!File.Exists(identPath))
        {
            result.Errors.Add("IDENT.DAT not found in " + folderPath + ".");
            return result;
        }

        try
        {
            result.Ident = ParseIdentFile(File.ReadAllBytes(identPath));
        }
        catch (InvalidDataException ex)
        {
            result.Errors.Add("IDENT.DAT: " + ex.Message);
            return result;
        }

        // Ordinal case-insensitive sorting keeps the file order stable. This order later decides
        // segment numbering on import.
        var sgmpFiles = Directory.GetFiles(folderPath, "SGMP*.DAT", SearchOption.TopDirectoryOnly)
            .OrderBy(f => f, StringComparer.OrdinalIgnoreCase)
            .ToList();
        // After the SGMP*.DAT files, also parse any other SGMP* file whose name stem
        // is not already covered; files that do not parse surface as errors.
        var coveredStems = sgmpFiles
            .Select(f => Path.GetFileNameWithoutExtension(f))
            .ToHashSet(StringComparer.OrdinalIgnoreCase);
        // These are SGMP-prefixed files with any other extension whose stem was not already
        // matched by a .DAT file. IDENT.DAT is excluded by name.
        var extraFiles = Directory.GetFiles(folderPath, "SGMP*.*", SearchOption.TopDirectoryOnly)
            .Where(f => Path.GetFileName(f).ToLower() != IdentFileName.ToLower())
            .Where(f => !coveredStems.Contains(Path.GetFileNameWithoutExtension(f)))
            .OrderBy(f => f, StringComparer.OrdinalIgnoreCase)
            .ToList();

        // The .DAT files always come before the extra files, and each group is in sorted order.
        foreach (var file in sgmpFiles.Concat(extraFiles))
        {
            var bytes = File.ReadAllBytes(file);
            var parsed = ParseSgmpFile(Path.GetFileName(file), bytes);
            result.Files.Add(parsed);
            result.Errors.AddRange(parsed.Errors);
        }

        // A folder with an IDENT.DAT but no SGMP files is still returned, and it carries this
        // error.
        if (result.Files.Count == 0)
            result.Errors.Add("No SGMPnnnnn.DAT key files found in " + folderPath + ".");

        return result;
    }

    /// <summary>Recurse into subfolders for every IDENT.DAT tree.</summary>
    public static List<SgmpFolderParseResult> ParseFolderTree(string rootPath)
    {
        var folders = new List<SgmpFolderParseResult>();
        if (!Directory.Exists(rootPath))
        {
            var empty = new SgmpFolderParseResult { FolderPath = rootPath };
            empty.Errors.Add("Folder not found: " + rootPath);
            folders.Add(empty);
            return folders;
        }

        // When the root itself holds IDENT.DAT, only the root is parsed and its subfolders are not
        // searched.
        if (File.Exists(Path.Combine(rootPath, IdentFileName)))
        {
            folders.Add(ParseFolder(rootPath));
            return folders;
        }

        // Folders that cannot be accessed are skipped instead of ending the whole scan.
        var options = new EnumerationOptions { RecurseSubdirectories = true, IgnoreInaccessible = true };
        foreach (var directory in Directory.EnumerateDirectories(rootPath, "*", options))
        {
            if (File.Exists(Path.Combine(directory, IdentFileName)))
                folders.Add(ParseFolder(directory));
        }

        return folders;
    }

    /// <summary>The 4-byte checksum over the IDENT record bytes (CRLFs included), big-endian on the wire.</summary>
    public static byte[] ComputeIdentChecksum(byte[] identRecords)
    {
        // The CRC is reversed into big-endian order to match how the parser reads the checkword.
        return BitConverter.GetBytes(CrcUtilities.CalculateEkms304Crc32(identRecords, 0, identRecords.Length)).Reverse().ToArray();
    }

    /// <summary>The 4-byte checksum over the first coveredLength bytes of a monthly key record, big-endian on the wire.</summary>
    public static byte[] ComputeRecordChecksum(byte[] recordBytes, int coveredLength)
    {
        return BitConverter.GetBytes(CrcUtilities.CalculateEkms304Crc32(recordBytes, 0, coveredLength)).Reverse().ToArray();
    }

    // Write a parsed folder back out: IDENT.DAT is rebuilt (only if the target does not
    // already hold one) and each SGMP file is rebuilt from its parsed records with fresh
    // checksums.
    public static void WriteFolder(SgmpFolderParseResult folder, string outputDirectory)
    {
        Directory.CreateDirectory(outputDirectory);

        if (folder.Ident == null)
            throw new InvalidOperationException("Cannot write an SGMP folder without parsed IDENT data.");

        // An IDENT.DAT already present in the target folder is left untouched.
        string identOut = Path.Combine(outputDirectory, IdentFileName);
        // An IDENT.DAT that already exists keeps its contents and checkword. Only the SGMP files
        // are overwritten.
        if (!File.Exists(identOut))
        {
            byte[] identBytes = BuildIdentFile(folder.Ident);
            File.WriteAllBytes(identOut, identBytes);
        }

        foreach (var file in folder.Files)
        {
            // Re-frame from the parsed monthly records rather than concatenating
            // the original bytes, so a trailing partial block or stray data from
            // a non-canonical source file is not copied through verbatim.
            var bytes = new byte[file.Records.Count * SgmpMonthlyRecord.RecordLength];
            for (int r = 0; r < file.Records.Count; r++)
                Array.Copy(BuildMonthlyRecord(file.Records[r]), 0, bytes, r * SgmpMonthlyRecord.RecordLength, SgmpMonthlyRecord.RecordLength);
            File.WriteAllBytes(Path.Combine(outputDirectory, file.FileName), bytes);
        }
    }

    // ----- Write / synthesize helpers -----

    // Title record:   "SHORT TITLE:" + 6 blanks + 25-char short title + CRLF
    // Edition record: "EDITION:" + 10 blanks + 6-char edition + CRLF
    // Class record:   "CLASSIFICATION:" + 3 blanks + 40-char classification + CRLF
    // followed by the 4-byte checkword over those three records and a final CRLF.
    public static byte[] BuildIdentFile(SgmpIdentInfo ident)
    {
        string title = "SHORT TITLE:" + PadField(ident.ShortTitle, 6, 25) + "\r\n";
        string edition = "EDITION:" + PadField(ident.Edition, 10, 6) + "\r\n";
        string classification = "CLASSIFICATION:" + PadField(ident.Classification, 3, 40) + "\r\n";
        byte[] headers = System.Text.Encoding.ASCII.GetBytes(title + edition + classification);

        byte[] checkWord = ComputeIdentChecksum(headers);
        byte[] identFile = new byte[headers.Length + 4 + 2];
        Array.Copy(headers, identFile, headers.Length);
        Array.Copy(checkWord, 0, identFile, headers.Length, 4);
        identFile[headers.Length + 4] = 0x0D; // CR
        identFile[headers.Length + 5] = 0x0A; // LF
        return identFile;
    }

    // Monthly key record: [0,14) label + 11 packets + [454,458) checksum.
    public static byte[] BuildMonthlyRecord(SgmpMonthlyRecord record)
    {
        var file = new byte[SgmpMonthlyRecord.RecordLength];

        // A label shorter than 14 characters is blank-padded. Only the first 14 bytes are copied,
        // so a longer label is cut off.
        byte[] label = System.Text.Encoding.ASCII.GetBytes(record.Label.PadRight(SgmpMonthlyRecord.LabelSize));
        Array.Copy(label, 0, file, 0, SgmpMonthlyRecord.LabelSize);

        var allPackets = record.KeyPackets.Concat(record.SignaturePackets).ToList();
        // If a record has fewer than eleven packets, the missing ones stay zero-filled and the
        // checksum is computed over those zeros.
        for (int i = 0; i < allPackets.Count && i < 11; i++)
        {
            byte[] packetBytes = allPackets[i].Raw;
            if (packetBytes.Length != 40)
                throw new InvalidOperationException($"Key packet {i + 1} is {packetBytes.Length} bytes, expected 40.");
            Array.Copy(packetBytes, 0, file, SgmpMonthlyRecord.LabelSize + i * 40, 40);
        }

        // The checksum is recomputed, so any checksum stored in the parsed record is never reused.
        byte[] crd = ComputeRecordChecksum(file, 454);
        Array.Copy(crd, 0, file, 454, 4);
        return file;
    }

    // Left-justify and blank-pad (or truncate) the value to the field width,
    // then prefix the field's leading blanks.
    private static string PadField(string value, int leadingBlanks, int width)
    {
        value ??= "";
        // PadField("AB", 6, 25) gives 6 blanks, then "AB", then 23 blanks: 31 characters, or 45
        // bytes with "SHORT TITLE:" and the CRLF.
        string fieldBody = value.Length >= width ? value.Substring(0, width) : value.PadRight(width);
        return new string(' ', leadingBlanks) + fieldBody;
    }

    // Upper-cases the classification name; a blank name or plain UNCLASSIFIED
    // becomes UNCLASSIFIED//FOUO.
    public static string NormalizeClassification(string? classificationName)
    {
        // The comparison runs after upper-casing, so "unclassified" also becomes
        // UNCLASSIFIED//FOUO.
        string name = string.IsNullOrWhiteSpace(classificationName) ? "UNCLASSIFIED" : classificationName.ToUpperInvariant();
        return name == "UNCLASSIFIED" ? "UNCLASSIFIED//FOUO" : name;
    }

    // Stateless export for the classification-aware save flow, where the selected keys
    // are given as segments rather than a parsed folder. Writes IDENT.DAT plus the
    // monthly records in groups of three: the first file is SGMP{CNET}.DAT, further
    // ones SGMP{CNET}2.DAT, SGMP{CNET}3.DAT, ... Returns an empty string on success,
    // otherwise an error message. Each segment must carry the raw 458-byte record.
    public static string ExportSegmentsToFolder(string outputDirectory, string shortTitle, string editionName, string classificationName, IReadOnlyList<Segment> segments)
    {
        if (segments == null || segments.Count == 0)
            return "No keys are selected.";

        var records = new List<SgmpMonthlyRecord>();
        // Records are written in segment Number order and are re-indexed 1..n in that order. The
        // first segment that fails makes the method return its message, before any file is
        // written.
        foreach (var segment in segments.OrderBy(s => s.Number))
        {
            byte[] raw;
            try { raw = Convert.FromBase64String(segment.EncryptedKey ?? ""); }
            catch (FormatException) { return $"Segment #{segment.Number}: its key data is not valid Base64 - only keys imported from an SGMP folder (ICD-GPS-723) can be saved in this format."; }
            if (raw.Length != SgmpMonthlyRecord.RecordLength)
                return $"Segment #{segment.Number}: its key data is {raw.Length} bytes, not an ICD-GPS-723 (SGMP) monthly record ({SgmpMonthlyRecord.RecordLength} bytes) - only SGMP-imported keys can be saved in this format.";

            try { records.Add(ParseMonthlyRecord(raw, 0, records.Count + 1)); }
            catch (InvalidDataException ex) { return $"Segment #{segment.Number}: {ex.Message}"; }
        }

        var ident = new SgmpIdentInfo
        {
            ShortTitle = shortTitle,
            Edition = editionName,
            Classification = NormalizeClassification(classificationName)
        };

        Directory.CreateDirectory(outputDirectory);
        // IDENT.DAT is always overwritten here, and its classification comes from the normalized
        // name.
        File.WriteAllBytes(Path.Combine(outputDirectory, IdentFileName), BuildIdentFile(ident));

        var written = new List<string>();
        // Seven records produce files of 3, 3 and 1 record. With CNET 00015 they are named
        // SGMP00015.DAT, SGMP000152.DAT and SGMP000153.DAT.
        for (int file = 0; file * 3 < records.Count; file++)
        {
            var chunk = records.Skip(file * 3).Take(3).ToList();
            // cnetId comes from the monthly label of the first record in the file.
            string cnetId = chunk[0].CnetId;
            string fileName = file == 0 ? "SGMP" + cnetId + ".DAT" : $"SGMP{cnetId}{file + 1}.DAT";
            var bytes = new byte[chunk.Count * SgmpMonthlyRecord.RecordLength];
            for (int r = 0; r < chunk.Count; r++)
                Array.Copy(BuildMonthlyRecord(chunk[r]), 0, bytes, r * SgmpMonthlyRecord.RecordLength, SgmpMonthlyRecord.RecordLength);
            File.WriteAllBytes(Path.Combine(outputDirectory, fileName), bytes);
            written.Add(fileName);
        }

        Log($"SGMP export: '{shortTitle}' edition '{editionName}' -> {outputDirectory}: {IdentFileName} + {string.Join(", ", written)} ({records.Count} monthly record(s)).");
        return string.Empty;
    }

    // Import an already-parsed folder into the application's database using the
    // "one ShortTitle + one Edition per folder, create only if missing" model
    // described above.
    public static string ImportToDatabase(SgmpFolderParseResult folder)
    {
        if (folder.Ident == null)
            throw new InvalidOperationException("Cannot import an SGMP folder without parsed IDENT data.");
        if (!folder.IsValid)
            throw new InvalidOperationException("SGMP folder failed validation: " + string.Join(" ", folder.Errors));

        using var context = new KeyContext();

        var incomingSt = BuildShortTitleGraph(folder);
        // Editions and their segments are loaded eagerly because the matching below searches them
        // in memory.
        var existingSt = context.ShortTitles
            .Include(s => s.Edition).ThenInclude(e => e.Segment)
            .FirstOrDefault(s => s.NationalShortTitle == incomingSt.NationalShortTitle.Trim());

        // Every import adds a new Key row, and the reused or new short title is attached to it.
        var key = new Key
        {
            KeyId = 0,
            IssueDate = DateTime.Now.ToString("yyyy-MM-dd"),
            ShortTitle = new List<ShortTitle>()
        };

        if (existingSt == null)
        {
            key.ShortTitle.Add(incomingSt);
            Log("SGMP import: creating new ShortTitle '" + incomingSt.NationalShortTitle + "'");
        }
        else
        {
            key.ShortTitle.Add(existingSt);
            // Only the material type is refreshed on a reused short title.
            existingSt.MaterialType = incomingSt.MaterialType;
            Log($"SGMP import: reusing existing ShortTitle '{existingSt.NationalShortTitle}' (id={existingSt.ShortTitleId})");

            var incomingEd = incomingSt.Edition.First();
            var existingEd = existingSt.Edition.FirstOrDefault(e => e.EditionName == incomingEd.EditionName.Trim());

            if (existingEd == null)
            {
                // Both the navigation and the foreign key are set, so the new edition ends up
                // under the existing row.
                incomingEd.ShortTitle = existingSt;
                incomingEd.ShortTitleId = existingSt.ShortTitleId;
                existingSt.Edition.Add(incomingEd);
                Log($"SGMP import: adopted new Edition '{incomingEd.EditionName}' under '{existingSt.NationalShortTitle}'");
            }
            else
            {
                // Metadata is overwritten with the defaults built for the import, so values set
                // earlier on the edition are replaced.
                UpdateEditionMetadata(existingEd, incomingEd);
                foreach (var incomingSeg in incomingEd.Segment)
                {
                    // Segments match by Number, which is their position in folder order. A record
                    // that moves to another position is therefore matched to a different segment.
                    var existingSeg = existingEd.Segment.FirstOrDefault(s => s.Number == incomingSeg.Number);
                    if (existingSeg == null)
                    {
                        incomingSeg.Edition = existingEd;
                        incomingSeg.EditionId = existingEd.EditionId;
                        existingEd.Segment.Add(incomingSeg);
                        Log($"SGMP import: adopted new Segment #{incomingSeg.Number} for Edition '{existingEd.EditionName}'");
                    }
                    else if (existingSeg.EncryptedKey != incomingSeg.EncryptedKey)
                    {
                        existingSeg.EncryptedKey = incomingSeg.EncryptedKey;
                        existingSeg.EncryptedKeySize = incomingSeg.EncryptedKeySize;
                        existingSeg.Size = incomingSeg.Size;
                        existingSeg.SegmentName = incomingSeg.SegmentName;
                        Log($"SGMP import: updated Segment #{existingSeg.Number} of Edition '{existingEd.EditionName}' with newest key data");
                    }
                }
            }
        }

        // Adding the key graph inserts the new entities. Short titles, editions and segments that
        // were loaded by the query stay tracked and are updated.
        context.Add(key);
        context.SaveChanges();

        int totalKeyPackets = folder.Files.Sum(f => f.Records.Sum(r => r.KeyPackets.Count));
        var ident = folder.Ident!;
        return $"SGMP import complete: {ident.ShortTitle} edition {ident.Edition}, {folder.Files.Count} file(s), {folder.TotalMonthlyRecords} monthly record(s), {totalKeyPackets} key packet(s).";
    }

    private static ShortTitle BuildShortTitleGraph(SgmpFolderParseResult folder)
    {
        var ident = folder.Ident!;
        var edition = new Edition
        {
            EditionId = 0,
            EditionName = ident.Edition,
            EffectiveDate = "",
            SupersessionDate = "",
            SupersessionDuration = "",
            SupersessionUnits = 0,
            CryptoDuration = "",
            CryptoUnits = 0,
            Register = 0,
            Classification = 1, // UNCLASSIFIED
            KeyUse = 0,
            NATOOwnership = 0,
            ALC = 0,
            Segment = new List<Segment>()
        };

        // Numbering carries on across files, so segment N is the Nth record in the order the
        // folder's files were parsed.
        int segmentNumber = 1;
        foreach (var file in folder.Files)
        {
            foreach (var record in file.Records)
            {
                edition.Segment.Add(new Segment
                {
                    SegmentId = 0,
                    UID = 0,
                    Number = segmentNumber,
                    KeyType = 6,       // alphanumeric
                    KeySource = 0,     // NOT ENCRYPTED
                    KeyStatus = 0,
                    RegisterNumber = 0,
                    SegmentEffectiveDate = "",
                    SegmentExpirationDate = "",
                    TextID = "",
                    EncryptorSegment = 0,
                    EncryptedKey = Convert.ToBase64String(record.Raw), // misnamed column, holds raw record bytes as on disk
                    EncryptedKeySize = SgmpMonthlyRecord.RecordLength,
                    ContentEncoding = "",
                    EncryptionType = 0, // NONE
                    SegmentHash = Array.Empty<byte>(),
                    SegmentName = record.Label.Trim(), // "SGMP 00015 M2"
                    SegmentData = "",
                    SegmentType = 0,
                    Size = SgmpMonthlyRecord.RecordLength
                });
                segmentNumber++;
            }
        }

        return new ShortTitle
        {
            ShortTitleId = 0,
            NationalShortTitle = ident.ShortTitle,
            MaterialType = 2, // Key material
            KeyId = null,
            Edition = new List<Edition> { edition }
        };
    }

    private static void UpdateEditionMetadata(Edition existing, Edition incoming)
    {
        existing.EffectiveDate = incoming.EffectiveDate;
        existing.SupersessionDate = incoming.SupersessionDate;
        existing.SupersessionDuration = incoming.SupersessionDuration;
        existing.SupersessionUnits = incoming.SupersessionUnits;
        existing.CryptoDuration = incoming.CryptoDuration;
        existing.CryptoUnits = incoming.CryptoUnits;
        existing.Register = incoming.Register;
        existing.Classification = incoming.Classification;
        existing.KeyUse = incoming.KeyUse;
        existing.NATOOwnership = incoming.NATOOwnership;
        existing.ALC = incoming.ALC;
    }

    private static void Log(string message)
    {
        string line = $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff}] {message}";
        try
        {
            // Any failure to create the folder or write the log is swallowed, so logging never
            // ends an import or export.
            Directory.CreateDirectory(Path.GetDirectoryName(LogFilePath) ?? ".");
            File.AppendAllText(LogFilePath, line + Environment.NewLine);
        }
        catch { /* logging must never break import */ }
    }

    private static readonly Dictionary<int, SgmpKeyPacketType> TypeCodeMap = new()
    {
        { 32, SgmpKeyPacketType.Buek },
        { 33, SgmpKeyPacketType.Btek1 },
        { 34, SgmpKeyPacketType.Btek2 },
        { 36, SgmpKeyPacketType.Btek3 },
        { 41, SgmpKeyPacketType.Bkekr },
        { 42, SgmpKeyPacketType.Bkekb },
        { 51, SgmpKeyPacketType.BkekX },
        { 44, SgmpKeyPacketType.Mapubp },
        { 61, SgmpKeyPacketType.SgmpSignature },
        { 60, SgmpKeyPacketType.RkpSignature }
    };

    private static readonly Dictionary<SgmpKeyPacketType, string> TypeNames = new()
    {
        { SgmpKeyPacketType.Buek, "BUEK" },
        { SgmpKeyPacketType.Btek1, "BTEK1" },
        { SgmpKeyPacketType.Btek2, "BTEK2" },
        { SgmpKeyPacketType.Btek3, "BTEK3" },
        { SgmpKeyPacketType.Bkekr, "BKEKR" },
        { SgmpKeyPacketType.Bkekb, "BKEKB" },
        { SgmpKeyPacketType.BkekX, "BKEKX" },
        { SgmpKeyPacketType.Mapubp, "MAPUBP" },
        { SgmpKeyPacketType.SgmpSignature, "SGMP Digital Signature" },
        { SgmpKeyPacketType.RkpSignature, "RKP Digital Signature" }
    };

    // IDENT.DAT: CRLF-terminated SHORT TITLE / EDITION / CLASSIFICATION records,
    // followed by a 4-byte checkword computed over those 3 records + CRLFs.
    private const int IdentShortTitleRecordSize = 45;  // "SHORT TITLE:" + 31 chars + CRLF
    private const int IdentEditionRecordSize = 26;     // "EDITION:" + 16 chars + CRLF
    private const int IdentClassificationRecordSize = 60; // "CLASSIFICATION:" + 43 chars + CRLF
    public const string IdentFileName = "IDENT.DAT";

    private static readonly string LogFilePath = Path.Combine(Path.GetTempPath(), "RKPA_Temp", "sgmp_import.log");
}
