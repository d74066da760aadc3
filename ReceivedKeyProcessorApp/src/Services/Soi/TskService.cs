using System.Security.Cryptography;
using Microsoft.EntityFrameworkCore;
using ReceivedKeyProcessorApp.Domain.Models;
using ReceivedKeyProcessorApp.Infrastructure.Data;

namespace ReceivedKeyProcessorApp.Services.Soi;

/// <summary>One keyset: 15 variable bytes with RBECS parity.</summary>
public sealed class TskRecord
{
    public const int VariableLength = 15;

    public string Name { get; set; } = string.Empty;

    /// <summary>15 bytes of SOI variable data.</summary>
    public byte[] Variable { get; set; } = new byte[VariableLength];

    public byte NormalParity { get; set; }

    public byte InverseParity { get; set; }

    /// <summary>16-byte wire form (variable + normal parity).</summary>
    public byte[] ToWireVariable()
    {
        // Wire form is 16 bytes: the variable followed by the normal parity only; the inverse
        // parity is never sent.
        var wire = new byte[VariableLength + 1];
        Array.Copy(Variable, wire, VariableLength);
        wire[VariableLength] = NormalParity;
        return wire;
    }

    /// <summary>
    /// Upper-case hex of the 15 variable bytes, 30 characters long.
    /// </summary>
    public string VariableHex => Convert.ToHexString(Variable);
}

/// <summary>
/// TSK keysets for SOI. A keyset is 15 random variable bytes; the normal parity
/// is computed with the RBECS CRC8 algorithm and the inverse parity is its
/// bitwise NOT. The database stores each record as one Hex string of 17 bytes:
/// 15 variable bytes + normal parity + inverse parity.
/// </summary>
public class TskService
{
    public const int KeyTypeTsk = 7;          // KeycryptName "TSK"
    public const int KeyTypeIcomTsk = 11;     // "ICOM TSK"
    public const int KeyTypeNonIcomTsk = 12;  // "NON ICOM TSK"
    public const int StoredRecordLength = 17; // 15 variable + normal parity + inverse parity

    public TskRecord Generate(string name)
    {
        var variable = new byte[TskRecord.VariableLength];
        // Random bytes come from the cryptographic generator, and the parity is computed straight
        // after so the two always agree.
        RandomNumberGenerator.Fill(variable);

        var record = new TskRecord { Name = name ?? string.Empty, Variable = variable };
        ComputeParities(record);
        return record;
    }

    /// <summary>Generate keysets named <paramref name="baseName"/>01, 02 ... (1..1000).</summary>
    public List<TskRecord> GenerateMany(string baseName, int count)
    {
        // At most 1000 names are allowed; with the D2 format, numbers from 100 up are three
        // digits, for example base01 to base99, then base100.
        if (count < 1 || count > 1000) { throw new ArgumentOutOfRangeException(nameof(count), "Generate between 1 and 1000 TSKs."); }
        var records = new List<TskRecord>(count);
        // Numbering starts at 1 and pads to two digits, so count 3 gives base01, base02 and
        // base03.
        for (int i = 1; i <= count; i++) { records.Add(Generate($"{baseName}{i:D2}")); }
        return records;
    }

    public void ComputeParities(TskRecord record)
    {
        // Normal parity = RbecsCrc8(variable, len 15, initial 0); inverse = bitNOT.
        record.NormalParity = RbecsCrc8.ChecksumBlock(record.Variable, 0, TskRecord.VariableLength);
        // The inverse parity is the bitwise NOT, so normal 0x3C gives inverse 0xC3, and the two
        // always XOR to 0xFF.
        record.InverseParity = (byte)~record.NormalParity;
    }

    /// <summary>
    /// Persist keysets to the edition store (ShortTitle -> Edition -> Segment).
    /// Every TSK is stored as one Hex string of the 15 variable bytes followed by
    /// the normal and inverse parity bytes. KeyType is 7 (TSK), 11 (ICOM TSK) or
    /// 12 (NON ICOM TSK).
    /// </summary>
    public async Task<int> StoreInDatabaseAsync(string shortTitleName, string editionName, int keyTypeId, IReadOnlyList<TskRecord> tsks, string effectiveDate, string expirationDate, int classificationId = 1, string cryptoDuration = "", int cryptoUnits = 4)
    {
        if (string.IsNullOrWhiteSpace(shortTitleName)) { throw new InvalidOperationException("A short title name is required."); }
        if (keyTypeId is not (KeyTypeTsk or KeyTypeIcomTsk or KeyTypeNonIcomTsk))
        {
            throw new ArgumentException("Key type must be TSK (7), ICOM TSK (11) or NON ICOM TSK (12).", nameof(keyTypeId));
        }
        if (tsks is null || tsks.Count == 0) { throw new InvalidOperationException("Nothing to store - generate TSKs first."); }

        await using var db = new KeyContext();
        // Editions are loaded eagerly so the edition lookup below works on the title that was just
        // found.
        var shortTitle = await db.ShortTitles.Include(st => st.Edition).FirstOrDefaultAsync(st => st.NationalShortTitle == shortTitleName);
        if (shortTitle is null)
        {
            // A new short title needs a Key row with a generated KeyId first, so this save must
            // run before the title is added.
            var key = new Key { IssueDate = DateTime.Now.ToString("dd MMM yyyy") };
            db.Keys.Add(key);
            await db.SaveChangesAsync();
            // This save gives the title its ShortTitleId, which the new edition below refers to.
            shortTitle = new ShortTitle { NationalShortTitle = shortTitleName, MaterialType = 3, KeyId = key.KeyId };
            db.ShortTitles.Add(shortTitle);
            await db.SaveChangesAsync();
        }

        var edition = shortTitle.Edition?.FirstOrDefault(e => e.EditionName == editionName);
        if (edition is null)
        {
            edition = new Edition
            {
                EditionName = editionName,
                Classification = classificationId,
                KeyUse = 0,
                ALC = 1,
                NATOOwnership = 1,
                EffectiveDate = effectiveDate ?? string.Empty,
                SupersessionDate = expirationDate ?? string.Empty,
                SupersessionDuration = string.Empty,
                CryptoDuration = cryptoDuration,
                CryptoUnits = cryptoUnits,
                ShortTitleId = shortTitle.ShortTitleId
            };
            db.Editions.Add(edition);
            await db.SaveChangesAsync();
        }
        else
        {
            // Null dates keep the stored values, but classification, crypto duration and units are
            // always overwritten.
            edition.EffectiveDate = effectiveDate ?? edition.EffectiveDate;
            edition.SupersessionDate = expirationDate ?? edition.SupersessionDate;
            edition.Classification = classificationId;
            edition.CryptoDuration = cryptoDuration;
            edition.CryptoUnits = cryptoUnits;
            await db.SaveChangesAsync();
        }

        // Segment numbers continue after the highest existing number in this edition, or start at
        // 1 when it has none; the null-able projection makes Max return null on an empty set
        // instead of throwing.
        int number = (db.Segments.Where(s => s.EditionId == edition.EditionId).Select(s => (int?)s.Number).Max() ?? 0) + 1;

        foreach (var record in tsks)
        {
            var segment = new Segment
            {
                EditionId = edition.EditionId,
                KeyType = keyTypeId,
                KeyStatus = 1,
                KeySource = 0,
                Number = number++,
                TextID = record.Name,
                SegmentName = record.Name,
                // One Hex string: 15 variable bytes, the normal parity and the
                // inverse parity.
                SegmentData = ToStoredHex(record),
                EncryptedKey = Convert.ToBase64String(record.Variable),
                ContentEncoding = "Base64",
                EncryptedKeySize = TskRecord.VariableLength,
                Size = TskRecord.VariableLength,
                ContentType = "application/octet-stream",
                SegmentEffectiveDate = effectiveDate ?? string.Empty,
                SegmentExpirationDate = expirationDate ?? string.Empty,
                SegmentType = 0,
                EncryptorSegment = 0,
                SegmentHash = Array.Empty<byte>()
            };
            db.Segments.Add(segment);
        }
        // All segments are saved together in one call, so a failure stores none of this batch.
        await db.SaveChangesAsync();
        return tsks.Count;
    }

    /// <summary>Load TSK segments (KeyType 7/11/12) from the database, reconstructing clear keysets. Returns each keyset with its stored KeyType, ShortTitle, Edition, effective/supersession dates and edition data (classification, crypto duration/units).</summary>
    public async Task<List<(TskRecord Record, int KeyType, string ShortTitle, string EditionName, string EffectiveDate, string SupersessionDate, int Classification, (string CryptoDuration, int CryptoUnits) EditionData)>> RetrieveFromDatabaseAsync()
    {
        await using var db = new KeyContext();
        var segments = await db.Segments
            .Include(s => s.Edition).ThenInclude(e => e.ShortTitle)
            .Where(s => s.KeyType == KeyTypeTsk || s.KeyType == KeyTypeIcomTsk || s.KeyType == KeyTypeNonIcomTsk)
            .OrderBy(s => s.Edition.ShortTitle.NationalShortTitle).ThenBy(s => s.Number)
            .ToListAsync();

        var result = new List<(TskRecord, int, string, string, string, string, int, (string, int))>();
        foreach (var s in segments)
        {
            // TextID is preferred as the record name and SegmentName is used only when TextID is
            // null.
            var record = FromStoredHex(s.SegmentData, s.TextID ?? s.SegmentName ?? string.Empty);
            result.Add((record, s.KeyType, s.Edition?.ShortTitle?.NationalShortTitle ?? string.Empty, s.Edition?.EditionName ?? string.Empty, s.Edition?.EffectiveDate ?? string.Empty, s.Edition?.SupersessionDate ?? string.Empty, s.Edition?.Classification ?? 1, (s.Edition?.CryptoDuration ?? string.Empty, s.Edition?.CryptoUnits ?? 4)));
        }
        return result;
    }

    /// <summary>Find a stored keyset by its Text ID (key name).</summary>
    public async Task<TskRecord?> FindByNameAsync(string name)
    {
        if (string.IsNullOrWhiteSpace(name)) { return null; }
        var all = await RetrieveFromDatabaseAsync();
        // Matching ignores case and trims the query. When nothing matches, the default tuple
        // yields a null Record.
        return all.FirstOrDefault(t => string.Equals(t.Record.Name, name.Trim(), StringComparison.OrdinalIgnoreCase)).Record;
    }

    /// <summary>17-byte stored record as Hex: 15 variable bytes + normal parity + inverse parity.</summary>
    public static string ToStoredHex(TskRecord record)
    {
        var all = new byte[StoredRecordLength];
        // Layout is 15 variable bytes, the normal parity at index 15 and the inverse at 16; for
        // example 17 bytes give 34 hex characters.
        Array.Copy(record.Variable, all, TskRecord.VariableLength);
        all[TskRecord.VariableLength] = record.NormalParity;
        all[TskRecord.VariableLength + 1] = record.InverseParity;
        return Convert.ToHexString(all);
    }

    public static TskRecord FromStoredHex(string? storedHex, string name)
    {
        var record = new TskRecord { Name = name ?? string.Empty };
        if (!string.IsNullOrWhiteSpace(storedHex))
        {
            try
            {
                var bytes = Convert.FromHexString(storedHex.Trim());
                // Stored data shorter than 15 bytes leaves the variable all zeros; longer data
                // uses only the first 15 bytes.
                if (bytes.Length >= TskRecord.VariableLength)
                {
                    Array.Copy(bytes, record.Variable, TskRecord.VariableLength);
                }
                // Stored parities are kept only for exactly 17 bytes; any other length, or invalid
                // hex, gets freshly computed parities.
                if (bytes.Length == StoredRecordLength)
                {
                    record.NormalParity = bytes[TskRecord.VariableLength];
                    record.InverseParity = bytes[TskRecord.VariableLength + 1];
                    return record;
                }
            }
            catch (FormatException) { /* fall through to recomputed parities */ }
        }
        new TskService().ComputeParities(record);
        return record;
    }
}
