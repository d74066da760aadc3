using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using ReceivedKeyProcessorApp.Domain.Entities;
using ReceivedKeyProcessorApp.Infrastructure.Data;

namespace ReceivedKeyProcessorApp.Services.Soi;

/// <summary>One parsed MWOD row: six segment frequencies (MHz) plus its 1-99 index.</summary>
public sealed class MwodRow
{
    /// <summary>The 1-99 row index (the 7th numeric of the input line; assigned sequentially when absent).</summary>
    public int Index { get; set; }

    /// <summary>Exactly six segment frequencies in MHz, file order (Segment 1..6).</summary>
    public List<double> Segments { get; set; } = [];

    /// <summary>The source line as imported (trimmed).</summary>
    public string SourceText { get; set; } = string.Empty;

    /// <summary>Non-empty when the row carries an import warning (the row still loads).</summary>
    public string Warning { get; set; } = string.Empty;
}

/// <summary>The outcome of parsing an MWOD file (one row per non-empty line).</summary>
public sealed class MwodImportResult
{
    /// <summary>True when every line parsed; <see cref="Rows"/> holds the rows to load.</summary>
    public bool Ok { get; set; }

    /// <summary>The explicit reason on failure (the first bad line).</summary>
    public string Error { get; set; } = string.Empty;

    /// <summary>The parsed rows, file order.</summary>
    public List<MwodRow> Rows { get; } = [];
}

/// <summary>Lightweight MWOD listing entry for the browser pane.</summary>
public sealed class MwodSummary
{
    /// <summary>Database PK.</summary>
    public int Id { get; init; }

    /// <summary>MWOD name.</summary>
    public string Name { get; init; } = string.Empty;

    /// <summary>Stable 1-99 row identity.</summary>
    public int RowIndex { get; init; }

    /// <summary>Day of month (0-31; 0 = none).</summary>
    public int DayOfMonth { get; init; }

    /// <summary>Last update (UTC).</summary>
    public DateTime UpdatedAt { get; init; }
}

/// <summary>A stored MWOD, loaded for the editor.</summary>
public sealed class MwodDetail
{
    /// <summary>Database PK (0 for an MWOD not yet saved).</summary>
    public int Id { get; set; }

    /// <summary>MWOD name.</summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>Stable 1-99 row identity.</summary>
    public int RowIndex { get; set; }

    /// <summary>Day of month (0-31; 0 = none).</summary>
    public int DayOfMonth { get; set; }

    /// <summary>The imported line exactly as read.</summary>
    public string SourceText { get; set; } = string.Empty;

    /// <summary>The six segment frequencies in MHz, operator order (may be empty for a freshly created MWOD).</summary>
    public List<double> Segments { get; set; } = [];
}

/// <summary>
/// MWOD data service: the MWOD file parser and the stored MWOD list. Each MWOD carries six
/// segment frequencies on the 25 kHz grid within 225.000-399.975 MHz.
/// </summary>
public class MwodService
{
    /// <summary>Lowest valid MWOD segment frequency in MHz (225.000 MHz).</summary>
    public const double MinSegmentMhz = 225.0;

    /// <summary>Highest valid MWOD segment frequency in MHz (399.975 MHz).</summary>
    public const double MaxSegmentMhz = 399.975;

    /// <summary>The 25 kHz channel spacing in MHz.</summary>
    public const double StepMhz = 0.025;

    /// <summary>
    /// Parses an MWOD file: one row per non-empty line, six segment frequencies then an optional
    /// 1-99 row index, separated by spaces, tabs or commas; the row index is assigned sequentially
    /// when it is omitted. Every segment must sit on the 25 kHz grid inside the MWOD band.
    /// </summary>
    public static MwodImportResult ParseFile(string text)
    {
        var result = new MwodImportResult();
        if (string.IsNullOrWhiteSpace(text))
        {
            result.Error = "The file contains no MWOD rows.";
            return result;
        }

        int lineNumber = 0;
        // Both CRLF and LF line endings are split, and empty entries are kept so that lineNumber
        // counts blank lines and error messages match the file's own line numbers.
        foreach (string raw in text.Split(["\r\n", "\n"], StringSplitOptions.None))
        {
            lineNumber++;
            string line = raw.Trim();
            if (line.Length == 0)
                continue;

            // Commas, spaces and tabs are equivalent separators, and runs of them collapse into
            // one, so "a, b" and "a b" parse the same.
            string[] parts = line.Split([' ', '\t', ','], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            if (parts.Length < 6 || parts.Length > 7)
            {
                result.Error = "Line " + lineNumber + ": expected six segment frequencies (plus an optional row index) - found " + parts.Length + " value(s).";
                return result;
            }

            var segments = new List<double>(6);
            for (int index = 0; index < 6; index++)
            {
                if (!double.TryParse(parts[index], NumberStyles.Float, CultureInfo.InvariantCulture, out double value))
                {
                    result.Error = $"Line {lineNumber}: '{parts[index]}' is not a frequency (segment {index + 1}).";
                    return result;
                }
                if (!IsValidSegment(value))
                {
                    result.Error = $"Line {lineNumber}: {value.ToString("0.000", CultureInfo.InvariantCulture)} " +
                                    $"is not a valid MWOD segment frequency ({MinSegmentMhz:0.000}-{MaxSegmentMhz:0.000} MHz in 25 kHz steps).";
                    return result;
                }
                segments.Add(value);
            }

            MwodRow row = new() { Segments = segments, SourceText = line };
            // An index of 0, a negative or a non-numeric seventh value falls back to the
            // sequential index without error, and values above 99 are clamped to 99. Duplicate
            // indexes are not checked.
            if (parts.Length == 7 && int.TryParse(parts[6], out int index7) && index7 >= 1)
                row.Index = Math.Min(index7, 99);
            else
                row.Index = result.Rows.Count + 1; // sequential row-index generator

            // This only adds a warning; the row still loads. The window covers four grid points,
            // 300.000 to 300.075, and only segment 1 is checked.
            if (segments[0] >= 300.0 - 1e-9 && segments[0] <= 300.075 + 1e-9)
                row.Warning = "first segment is inside the TWOD/FMT-NET reserved window (300.000-300.075)";
            result.Rows.Add(row);
        }

        // This catches a file that is not blank but contains only whitespace lines.
        if (result.Rows.Count == 0)
        {
            result.Error = "The file contains no MWOD rows.";
            return result;
        }
        result.Ok = true;
        return result;
    }

    /// <summary>Formats a parsed row as its six MHz figures (3 decimals) and its index, tab-separated.</summary>
    public static string FormatRow(MwodRow row)
    {
        // The index is written after the six figures so that ParseFile reads the output back with
        // the same index.
        return string.Join("\t", row.Segments.Select(s => s.ToString("0.000", CultureInfo.InvariantCulture)).Append(row.Index.ToString(CultureInfo.InvariantCulture)));
    }

    /// <summary>Lists every persisted MWOD ordered by name.</summary>
    public async Task<List<MwodSummary>> ListMwodsAsync()
    {
        await using KeyContext db = new();
        List<SoiMwodEntity> rows = await db.SoiMwods.OrderBy(m => m.Name).ToListAsync();
        return rows.Select(m => new MwodSummary
        {
            Id = m.SoiMwodId,
            Name = m.Name,
            RowIndex = m.RowIndex,
            DayOfMonth = m.DayOfMonth,
            UpdatedAt = m.UpdatedAt
        }).ToList();
    }

    /// <summary>Loads one MWOD with its segment frequencies.</summary>
    public async Task<MwodDetail?> LoadMwodAsync(int id)
    {
        await using KeyContext db = new();
        SoiMwodEntity? row = await db.SoiMwods.FirstOrDefaultAsync(m => m.SoiMwodId == id);
        return row == null ? null : ToDetail(row);
    }

    /// <summary>
    /// Creates or updates an MWOD by name from the editor fields: name, row index, day, and the six
    /// segment frequencies. Throws <see cref="InvalidOperationException"/> on a missing name or an
    /// off-grid segment.
    /// </summary>
    public async Task SaveMwodAsync(MwodDetail detail)
    {
        if (detail == null || string.IsNullOrWhiteSpace(detail.Name))
            throw new InvalidOperationException("An MWOD name is required.");
        if (detail.Segments.Count != 6)
            throw new InvalidOperationException("An MWOD row carries exactly six segment frequencies.");
        foreach (double segment in detail.Segments)
        {
            if (!IsValidSegment(segment))
                throw new InvalidOperationException(segment.ToString("0.000", CultureInfo.InvariantCulture) + " is not a valid MWOD segment frequency.");
        }

        await using KeyContext db = new();
        // The name is the upsert key, just as for frequency resources, so RowIndex is not unique
        // and two names can share one index.
        SoiMwodEntity? row = await db.SoiMwods.FirstOrDefaultAsync(m => m.Name == detail.Name.Trim());
        if (row == null)
        {
            row = new SoiMwodEntity { Name = detail.Name.Trim() };
            db.SoiMwods.Add(row);
        }
        row.RowIndex = detail.RowIndex;
        // Out-of-range days are clamped rather than rejected; 0 means no day.
        row.DayOfMonth = Math.Clamp(detail.DayOfMonth, 0, 31);
        row.SourceText = detail.SourceText;
        row.SegmentsJson = JsonSerializer.Serialize(detail.Segments);
        row.UpdatedAt = DateTime.UtcNow;
        await db.SaveChangesAsync();
    }

    /// <summary>Deletes an MWOD by key; no-op when absent.</summary>
    public async Task DeleteMwodAsync(int id)
    {
        await using KeyContext db = new();
        SoiMwodEntity? row = await db.SoiMwods.FirstOrDefaultAsync(m => m.SoiMwodId == id);
        if (row != null)
        {
            db.SoiMwods.Remove(row);
            await db.SaveChangesAsync();
        }
    }

    /// <summary>Deserializes the six MHz segment frequencies persisted on an MWOD row.</summary>
    public static List<double> DeserializeSegments(string? json)
    {
        return string.IsNullOrWhiteSpace(json) ? [] : JsonSerializer.Deserialize<List<double>>(json) ?? [];
    }

    /// <summary>True when the MHz value sits on the 25 kHz grid inside 225.000-399.975 MHz.</summary>
    public static bool IsValidSegment(double mhz)
    {
        double offset = mhz - MinSegmentMhz;
        int steps = (int)Math.Round(offset / StepMhz);
        // This uses the same tolerances as ChannelFromMhz: 1e-9 at the band edges and 1e-6 off the
        // grid, so 399.975 read from text passes.
        return mhz >= MinSegmentMhz - 1e-9 && mhz <= MaxSegmentMhz + 1e-9 && Math.Abs(offset - steps * StepMhz) <= 1e-6;
    }

    /// <summary>Maps a row to its detail view model.</summary>
    private static MwodDetail ToDetail(SoiMwodEntity row)
    {
        return new MwodDetail
        {
            Id = row.SoiMwodId,
            Name = row.Name,
            RowIndex = row.RowIndex,
            DayOfMonth = row.DayOfMonth,
            SourceText = row.SourceText,
            Segments = DeserializeSegments(row.SegmentsJson)
        };
    }
}
