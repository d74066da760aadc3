using System.Text.Json;
using System.Text.Json.Serialization;

namespace ReceivedKeyProcessorApp.Domain.Entities;

/// <summary>
/// The key (or KEK) chosen for an ECU location: a short title with all of its editions, some
/// editions with all their segments, or single segments. Kept as JSON in
/// EcuLocationAssignment.KeyJson/KekJson, not as a table.
/// </summary>
public class EcuKeySelection
{
    public int ShortTitleId { get; set; }
    public string ShortTitle { get; set; } = string.Empty;
    public bool AllEditions { get; set; }
    public List<int> EditionIds { get; set; } = new();
    public List<string> EditionNames { get; set; } = new();
    public int? SingleEditionId { get; set; }
    public bool AllSegments { get; set; }
    public List<int> SegmentIds { get; set; } = new();
    public List<int> SegmentNumbers { get; set; } = new();

    [JsonIgnore]
    public bool IsEmpty => ShortTitleId == 0 && string.IsNullOrEmpty(ShortTitle);

    /// <summary>Short title, then "all editions", the edition names, and the segment numbers.</summary>
    [JsonIgnore]
    public string Summary
    {
        get
        {
            if (IsEmpty) return string.Empty;
            if (AllEditions) return $"{ShortTitle} (all editions)";
            string editions = string.Join(", ", EditionNames);
            if (AllSegments || SegmentNumbers.Count == 0) return $"{ShortTitle} {editions} (all segments)";
            return $"{ShortTitle} {editions} seg {string.Join(", ", SegmentNumbers)}";
        }
    }

    public string ToJson() => JsonSerializer.Serialize(this);

    /// <summary>Null, empty or unreadable JSON gives an empty selection, never null.</summary>
    public static EcuKeySelection FromJson(string? json)
    {
        if (string.IsNullOrWhiteSpace(json)) return new EcuKeySelection();
        try
        {
            return JsonSerializer.Deserialize<EcuKeySelection>(json) ?? new EcuKeySelection();
        }
        catch (JsonException)
        {
            return new EcuKeySelection();
        }
    }
}
