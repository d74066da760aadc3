using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using ReceivedKeyProcessorApp.Domain.Entities;
using ReceivedKeyProcessorApp.Infrastructure.Data;

namespace ReceivedKeyProcessorApp.Services.Soi;

/// <summary>Lightweight resource listing entry for the browser pane.</summary>
public sealed class FrequencyResourceSummary
{
    /// <summary>Database PK.</summary>
    public int Id { get; set; }

    /// <summary>Resource name.</summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>Channel count.</summary>
    public int ChannelCount { get; set; }

    /// <summary>Last update (UTC).</summary>
    public DateTime UpdatedAt { get; set; }
}

/// <summary>A stored resource, loaded for the editor.</summary>
public sealed class FrequencyResourceDetail
{
    /// <summary>Database PK (0 for a resource not yet saved).</summary>
    public int Id { get; set; }

    /// <summary>Resource name.</summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>The source string exactly as entered.</summary>
    public string SourceText { get; set; } = string.Empty;

    /// <summary>The parsed channel numbers (0-2319, 30.000 MHz anchor), ascending.</summary>
    public List<int> Channels { get; set; } = [];
}

/// <summary>
/// Frequency-resource data service: the operator frequency-string parser and the stored
/// resource list.
/// </summary>
public class FrequencyResourceService
{
    /// <summary>Anchor frequency in MHz (channel 0).</summary>
    public const double MinMhz = 30.0;

    /// <summary>Highest valid frequency in MHz (channel 2319).</summary>
    public const double MaxMhz = 87.975;

    /// <summary>The 25 kHz channel spacing in MHz.</summary>
    public const double StepMhz = 0.025;

    /// <summary>Channel number: 0 at 30.000 MHz to 2319 at 87.975 MHz, 25 kHz steps.</summary>
    public static int ChannelFromMhz(double mhz)
    {
        // The 1e-9 band tolerance and 1e-6 grid tolerance absorb binary rounding, so 87.975 read
        // from text still maps to channel 2319; 30.0125 is rejected because it sits half a step
        // off the grid.
        double offset = mhz - MinMhz;
        // Rounding rather than truncating matters: 0.625 / 0.025 can come out as 24.999..., which
        // truncation would turn into channel 24 instead of 25.
        int steps = (int)Math.Round(offset / StepMhz);
        if (double.IsNaN(mhz) || mhz < MinMhz - 1e-9 || mhz > MaxMhz + 1e-9 || Math.Abs(offset - steps * StepMhz) > 1e-6)
            throw new ArgumentOutOfRangeException(nameof(mhz), mhz.ToString("0.000", CultureInfo.InvariantCulture) + " is not a valid SINCGARS frequency (30.000-87.975 MHz in 25 kHz steps).");
        return steps;
    }

    /// <summary>Frequency in MHz for a channel number (inverse of <see cref="ChannelFromMhz"/>).</summary>
    public static double MhzFromChannel(int channel)
    {
        // No range check is made here, so channels outside 0-2319 yield frequencies outside the
        // band; for example, channel 25 gives 30.625 MHz.
        return MinMhz + channel * StepMhz;
    }

    /// <summary>The frequency designator for a channel number (M##.### in MHz, e.g. M30.625).</summary>
    public static string FormatDesignator(int channel)
    {
        // Formats with the invariant culture so the decimal separator is always a dot, which keeps
        // the result readable by TryParseDesignator.
        return "M" + MhzFromChannel(channel).ToString("0.000", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Parses an operator frequency string into its channel list. Grammar: comma-separated
    /// segments; each segment is a single frequency (<c>M30.625</c>), an inclusive range
    /// (<c>M30.000-M31.000</c> or <c>M30.000 M31.000</c>), or a range with a kHz increment
    /// (<c>M30.000-M31.000-k050</c> or <c>M30.000-M31.000 k050</c>). Ranges are enumerated by the
    /// increment from the lower end; every frequency must land on the 30.000 + 0.025n MHz grid.
    /// On failure <see cref="FrequencyParseResult.Ok"/> is false and
    /// <see cref="FrequencyParseResult.Error"/> is explicit.
    /// </summary>
    public static FrequencyParseResult Parse(string text)
    {
        var result = new FrequencyParseResult();
        if (string.IsNullOrWhiteSpace(text))
        {
            result.Error = "Enter at least one frequency (e.g. M30.625 or M30.000-M31.000 k025).";
            return result;
        }

        // A SortedSet drops channels that overlapping segments repeat and keeps the list
        // ascending, which is the order the stored channel list promises.
        var channels = new SortedSet<int>();
        // Counts tokens across all segments so that error messages give a 1-based position within
        // the whole string, not within one segment.
        int token = 0;
        foreach (string segment in text.Split(','))
        {
            // Commas split segments first; a dash-joined token such as M30.000-M31.000-k050 is
            // then expanded into separate words, so both the dashed and the spaced forms reach the
            // same checks.
            string[] words = segment
                .Split([' ', '\t'], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .SelectMany(ExpandDashToken)
                .ToArray();
            // Empty segments, such as those from a trailing or doubled comma, are skipped rather
            // than rejected.
            if (words.Length == 0)
                continue;

            // A third word is only allowed when it is an increment; "M30 M31 M32" is rejected here
            // instead of being taken as a range.
            if (words.Length > 3 || (words.Length == 3 && !LooksLikeIncrement(words[2])))
            {
                result.Error = "Segment '" + segment.Trim() + "' has too many entries (use one frequency, a start/stop pair, or start/stop with a k### increment).";
                return result;
            }

            // This check runs before the token counter advances, so the reported position is that
            // of the stray increment itself.
            if (LooksLikeIncrement(words[0]))
            {
                result.Error = "Token " + (token + 1) + " ('" + words[0] + "') is an increment but no range precedes it.";
                return result;
            }
            token += words.Length;

            if (words.Length == 1)
            {
                if (!TryParseDesignator(words[0], out double mhz))
                {
                    result.Error = "Token " + token + " ('" + words[0] + "') is not a valid frequency (use M##.###, e.g. M30.625).";
                    return result;
                }
                int? channel = SafeChannelFromMhz(mhz, "'" + words[0] + "'", result);
                if (!channel.HasValue)
                    return result;
                channels.Add(channel.Value);
                // A single frequency is recorded as a one-channel range so that Ranges mirrors
                // each segment in input order.
                result.Ranges.Add((channel.Value, channel.Value));
                continue;
            }

            // Two words ending in an increment mean a lone frequency with a step, which has no
            // range to step through.
            if (words.Length == 2 && LooksLikeIncrement(words[1]))
            {
                result.Error = "Token " + token + " ('" + words[1] + "') is an increment but no range precedes it (a range needs two frequencies, e.g. M30.000-M31.000).";
                return result;
            }

            string? incrementToken = words.Length == 3 ? words[2] : null;
            if (!TryAddRange(words[0], words[1], incrementToken, channels, result))
                return result;
        }

        // Whitespace and commas alone can reach this point, for example ", ,", because every
        // segment was skipped as empty.
        if (channels.Count == 0)
        {
            result.Error = "No frequencies parsed.";
            return result;
        }
        result.Channels.AddRange(channels);
        result.Ok = true;
        return result;
    }

    /// <summary>
    /// Splits a token of the form M1-M2 or M1-M2-kX (no spaces around the dash) into its
    /// designators and increment tokens; any other token passes through unchanged.
    /// </summary>
    private static IEnumerable<string> ExpandDashToken(string token)
    {
        // The characters allowed here are only loose; digits and dots are accepted freely, and the
        // real numeric check happens later in TryParseDesignator and TryParseIncrement.
        Match dash = Regex.Match(token, @"^(?<a>[Mm][\d.]+)\s*-\s*(?<b>[Mm][\d.]+)(?:\s*-\s*(?<inc>[Kk][\d.]+))?$");
        if (dash.Success)
        {
            yield return dash.Groups["a"].Value;
            yield return dash.Groups["b"].Value;
            if (dash.Groups["inc"].Success)
                yield return dash.Groups["inc"].Value;
        }
        else
        {
            yield return token;
        }
    }

    /// <summary>Parses a frequency designator token (M prefix, case-insensitive) to MHz.</summary>
    private static bool TryParseDesignator(string token, out double mhz)
    {
        mhz = 0;
        if (string.IsNullOrEmpty(token) || (token[0] != 'M' && token[0] != 'm'))
            return false;
        // Parsing uses the invariant culture, so "M30.625" reads the same under any system locale.
        return double.TryParse(token[1..], NumberStyles.Float, CultureInfo.InvariantCulture, out mhz);
    }

    /// <summary>ChannelFromMhz folded into a failed <see cref="FrequencyParseResult"/>; null when the value is off-grid.</summary>
    private static int? SafeChannelFromMhz(double mhz, string tokenDisplay, FrequencyParseResult result)
    {
        try
        {
            return ChannelFromMhz(mhz);
        }
        catch (ArgumentOutOfRangeException)
        {
            // The range exception is turned into a result error so that Parse reports failures
            // through Error and never throws to its caller.
            result.Error = tokenDisplay + " is not a valid SINCGARS frequency (30.000-87.975 MHz in 25 kHz steps).";
            return null;
        }
    }

    /// <summary>
    /// Adds the inclusive start..stop range enumerated by the increment (k###, kHz; 25 kHz when
    /// absent). Returns false with an explicit error on a bad designator, a bad or oversized
    /// increment, or an off-grid frequency.
    /// </summary>
    private static bool TryAddRange(string startToken, string stopToken, string? incrementToken, SortedSet<int> channels, FrequencyParseResult result)
    {
        if (!TryParseDesignator(startToken, out double startMhz) || !TryParseDesignator(stopToken, out double stopMhz))
        {
            result.Error = $"'{startToken}-{stopToken}' is not a valid frequency range (use M##.###-M##.###).";
            return false;
        }

        double incrementMhz = StepMhz;
        if (incrementToken != null)
        {
            if (!TryParseIncrement(incrementToken, out incrementMhz))
            {
                result.Error = "'" + incrementToken + "' is not a valid increment (use k### in kHz, a multiple of 25, e.g. k025).";
                return false;
            }
        }

        // An increment is compared with the span before start and stop are ordered, so the check
        // works for reversed ranges too. A single-frequency range such as M30-M30 always fails
        // here, because its span is zero.
        if (incrementMhz <= 0 || incrementMhz > Math.Abs(stopMhz - startMhz) + 1e-9)
        {
            result.Error = "Increment " + incrementMhz.ToString("0.000", CultureInfo.InvariantCulture) + " MHz is larger than the range span.";
            return false;
        }
        // A range written high to low is normalised, so M31.000-M30.000 enumerates the same
        // channels as M30.000-M31.000.
        if (startMhz > stopMhz)
            (startMhz, stopMhz) = (stopMhz, startMhz);

        int? start = SafeChannelFromMhz(startMhz, "'" + startToken + "'", result);
        // Stop is only converted when start succeeded, so the error names the first bad endpoint
        // and is never overwritten.
        int? stop = start.HasValue ? SafeChannelFromMhz(stopMhz, "'" + stopToken + "'", result) : null;
        if (!start.HasValue || !stop.HasValue)
            return false;

        int startChannel = start.Value, stopChannel = stop.Value;
        // A k050 increment gives step 2, taking every second channel from the start. The stop
        // channel is only included when the span is a multiple of the step.
        int step = Math.Max(1, (int)Math.Round(incrementMhz / StepMhz));
        for (int channel = startChannel; channel <= stopChannel; channel += step)
            channels.Add(channel);
        result.Ranges.Add((startChannel, stopChannel));
        return true;
    }

    /// <summary>True when the token has an increment designator shape (k###, kHz, case-insensitive).</summary>
    private static bool LooksLikeIncrement(string token)
    {
        return token.Length > 0 && (token[0] == 'k' || token[0] == 'K');
    }

    /// <summary>Parses k### (kHz) to MHz; the value must be a multiple of 25 kHz.</summary>
    private static bool TryParseIncrement(string token, out double incrementMhz)
    {
        incrementMhz = 0;
        if (!LooksLikeIncrement(token))
            return false;
        if (!double.TryParse(token[1..], NumberStyles.Float, CultureInfo.InvariantCulture, out double khz))
            return false;

        incrementMhz = khz / 1000;
        // The value is still written to incrementMhz when the check fails, but callers only use it
        // on a true return. k000 and negative values are rejected here.
        return khz > 0 && Math.Abs(khz % 25.0) < 1e-6;
    }

    /// <summary>Lists every persisted frequency resource ordered by name.</summary>
    public async Task<List<FrequencyResourceSummary>> ListResourcesAsync()
    {
        await using KeyContext db = new();
        List<SoiFrequencyResourceEntity> rows = await db.SoiFrequencyResources.OrderBy(r => r.Name).ToListAsync();
        return rows.Select(r => new FrequencyResourceSummary
        {
            Id = r.FrequencyResourceId,
            Name = r.Name,
            ChannelCount = r.ChannelCount,
            UpdatedAt = r.UpdatedAt
        }).ToList();
    }

    /// <summary>Loads a resource by its trimmed name; null when absent.</summary>
    public async Task<FrequencyResourceDetail?> FindByNameAsync(string name)
    {
        if (string.IsNullOrWhiteSpace(name))
            return null;
        await using KeyContext db = new();
        // The name is trimmed here, matching the trim applied by SaveResourceAsync, so names that
        // differ only in surrounding spaces resolve to the same row.
        SoiFrequencyResourceEntity? row = await db.SoiFrequencyResources.FirstOrDefaultAsync(r => r.Name == name.Trim());
        return row == null ? null : ToDetail(row);
    }

    /// <summary>Loads one resource with its parsed channel list.</summary>
    public async Task<FrequencyResourceDetail> LoadResourceAsync(int id)
    {
        await using KeyContext db = new();
        SoiFrequencyResourceEntity row = await db.SoiFrequencyResources.FindAsync(id) ?? throw new InvalidOperationException($"Frequency resource {id} not found.");
        return ToDetail(row);
    }

    /// <summary>
    /// Creates or updates a resource by name from an operator frequency string. Throws
    /// <see cref="InvalidOperationException"/> when the string does not parse.
    /// </summary>
    public async Task<int> SaveResourceAsync(string name, string sourceText)
    {
        if (string.IsNullOrWhiteSpace(name))
            throw new InvalidOperationException("A resource name is required.");

        FrequencyParseResult parsed = Parse(sourceText);
        if (!parsed.Ok)
            throw new InvalidOperationException(parsed.Error);

        await using KeyContext db = new();
        // Name is the upsert key: saving under an existing trimmed name overwrites that resource's
        // text and channels.
        SoiFrequencyResourceEntity? row = await db.SoiFrequencyResources.FirstOrDefaultAsync(r => r.Name == name.Trim());
        if (row == null)
        {
            row = new SoiFrequencyResourceEntity { Name = name.Trim() };
            db.SoiFrequencyResources.Add(row);
        }
        // The untrimmed source text is stored, so the editor shows exactly what was typed.
        row.SourceText = sourceText;
        row.ChannelsJson = JsonSerializer.Serialize(parsed.Channels);
        row.ChannelCount = parsed.Channels.Count;
        row.UpdatedAt = DateTime.UtcNow;
        await db.SaveChangesAsync();
        // For a new row, the key is only populated by SaveChangesAsync, so it must be read after
        // that call.
        return row.FrequencyResourceId;
    }

    /// <summary>Deletes a resource by key; no-op when absent.</summary>
    public async Task DeleteResourceAsync(int id)
    {
        await using KeyContext db = new();
        SoiFrequencyResourceEntity? row = await db.SoiFrequencyResources.FindAsync(id);
        if (row != null)
        {
            db.SoiFrequencyResources.Remove(row);
            await db.SaveChangesAsync();
        }
    }

    /// <summary>Deserializes the JSON channel list persisted on a resource row.</summary>
    public static List<int> DeserializeChannels(string? json)
    {
        // Null, blank and JSON null all come back as an empty list, never null.
        return string.IsNullOrWhiteSpace(json) ? [] : JsonSerializer.Deserialize<List<int>>(json) ?? [];
    }

    /// <summary>Maps a row to its detail view model.</summary>
    private static FrequencyResourceDetail ToDetail(SoiFrequencyResourceEntity row)
    {
        return new FrequencyResourceDetail
        {
            Id = row.FrequencyResourceId,
            Name = row.Name,
            SourceText = row.SourceText,
            Channels = DeserializeChannels(row.ChannelsJson)
        };
    }
}
