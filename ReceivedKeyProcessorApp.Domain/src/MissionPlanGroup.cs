/*
 * Holds one group of key short title and edition references for a mission plan, mapped to the
 * MissionPlanGroup table and to XML elements of matching names. Each short title or edition id has
 * a navigation property that loads the referenced row. The WII and CVLL value lists go through
 * ParseValueSet, which prefers the newer comma-separated column, falls back to a single legacy
 * value, and normalizes the result into a sorted key. Equals and GetHashCode compare content only,
 * using those normalized keys, so groups stored in different rows or plans can still match.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Xml.Serialization;

namespace ReceivedKeyProcessorApp.Domain.Models;

/// <summary>
/// Represents a mission plan group
/// </summary>
[XmlRoot(ElementName = "MissionPlanGroup")]
[Table("MissionPlanGroup")]
public class MissionPlanGroup : IEquatable<MissionPlanGroup>
{
    /// <summary>
    /// Database-generated identity; Equals and GetHashCode ignore it, along with MissionPlanId,
    /// WiiId and GPSData, so rows with the same content in different plans compare equal.
    /// </summary>
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    public int MissionPlanGroupId { get; set; }

    [ForeignKey(nameof(MissionPlan))]
    public int MissionPlanId { get; set; }

    /// <summary>
    /// The BTEK and WKEK ids are non-nullable, so every row carries them; the short title and
    /// edition pairs that follow are nullable and may be absent.
    /// </summary>
    [XmlElement(ElementName = "BTEKShortTitle")]
    [Column("BTEKShortTitle")]
    public int BTEKShortTitleId { get; set; }

    [XmlElement(ElementName = "BTEKEdition")]
    [Column("BTEKEdition")]
    public int BTEKEditionId { get; set; }

    [XmlElement(ElementName = "WKEKShortTitle")]
    [Column("WKEKShortTitle")]
    public int WKEKShortTitleId { get; set; }

    [XmlElement(ElementName = "WKEKEdition")]
    [Column("WKEKEdition")]
    public int WKEKEditionId { get; set; }

    [XmlElement(ElementName = "KS0ShortTitle")]
    [Column("KS0ShortTitle")]
    public int? KS0ShortTitleId { get; set; }

    [XmlElement(ElementName = "KS0Edition")]
    [Column("KS0Edition")]
    public int? KS0EditionId { get; set; }

    [XmlElement(ElementName = "MKEKShortTitle")]
    [Column("MKEKShortTitleId")]
    public int? MKEKShortTitleId { get; set; }

    [XmlElement(ElementName = "MKEKEdition")]
    [Column("MKEKEditionId")]
    public int? MKEKEditionId { get; set; }

    [XmlElement(ElementName = "EFEKShortTitle")]
    [Column("EFEKShortTitleId")]
    public int? EFEKShortTitleId { get; set; }

    [XmlElement(ElementName = "EFEKEdition")]
    [Column("EFEKEditionId")]
    public int? EFEKEditionId { get; set; }

    [XmlElement(ElementName = "GPSShortTitle")]
    [Column("GPSShortTitleId")]
    public int? GPSShortTitleId { get; set; }

    [XmlElement(ElementName = "GPSEdition")]
    [Column("GPSEditionId")]
    public int? GPSEditionId { get; set; }

    [XmlElement(ElementName = "GPSData")]
    [Column("GPSData")]
    public byte[]? GPSData { get; set; }

    /// <summary>
    /// Foreign key for the WII navigation below; when WiiValues is blank, WII.Value is the legacy
    /// source for the WII value set, so WII must be loaded for that fallback to see it.
    /// </summary>
    [XmlElement(ElementName = "WII")]
    [ForeignKey("WII")]
    public int? WiiId { get; set; }

    [XmlElement(ElementName = "WiiValues")]
    [Column("WiiValues")]
    public string? WiiValues { get; set; }

    /// <summary>
    /// Legacy single CVLL value, consulted only when CvllValues is blank.
    /// </summary>
    [XmlElement(ElementName = "MissionCVLL")]
    [Column("MissionCVLL")]
    public string? MissionCVLL { get; set; }

    [XmlElement(ElementName = "CvllValues")]
    [Column("CvllValues")]
    public string? CvllValues { get; set; }

    [XmlElement(ElementName = "Encryption")]
    [Column("Encryption")]
    public string? EncryptionType { get; set; }

    [XmlElement(ElementName = "StartDate")]
    [Column("StartDate")]
    public string? StartDate { get; set; }

    [XmlElement(ElementName = "EndDate")]
    [Column("EndDate")]
    public string? EndDate { get; set; }

    public virtual MissionPlan? MissionPlan { get; set; } = null!;
    public virtual ShortTitle? BTEKShortTitle { get; set; } = null!;
    public virtual Edition? BTEKEdition { get; set; } = null!;
    public virtual ShortTitle? WKEKShortTitle { get; set; } = null!;
    public virtual Edition? WKEKEdition { get; set; } = null!;
    public virtual ShortTitle? KS0ShortTitle { get; set; }
    public virtual Edition? KS0Edition { get; set; }
    public virtual ShortTitle? MKEKShortTitle { get; set; }
    public virtual Edition? MKEKEdition { get; set; }
    public virtual ShortTitle? EFEKShortTitle { get; set; }
    public virtual Edition? EFEKEdition { get; set; }
    public virtual ShortTitle? GPSShortTitle { get; set; }
    public virtual Edition? GPSEdition { get; set; }
    public virtual WII? WII { get; set; }

    /// <summary>
    /// Computed on every read and never stored; if WiiValues is blank and WII is not loaded, the
    /// key is an empty string.
    /// </summary>
    public string? WIIValueSetKey => NormalizeValueSet(WiiValues, WII?.Value);

    public string? CVLLValueSetKey => NormalizeValueSet(CvllValues, MissionCVLL);

    public string[] GetWiiValueList() => ParseValueSet(WiiValues, WII?.Value);

    public string[] GetCvllValueList() => ParseValueSet(CvllValues, MissionCVLL);

    /// <summary>
    /// Joins the parsed list into one comparison key; the result is never null, only an empty
    /// string when there are no values, and " b, a ,B" becomes "A,B".
    /// </summary>
    private static string? NormalizeValueSet(string? values, string? legacy)
    {
        return string.Join(",", ParseValueSet(values, legacy));
    }

    private static string[] ParseValueSet(string? values, string? legacy)
    {
        // A non-blank new-style list wins outright and the legacy value is not merged in; the
        // legacy value is read only when the list is null, empty or whitespace.
        var source = !string.IsNullOrWhiteSpace(values) ? values : legacy;
        if (string.IsNullOrWhiteSpace(source))
        {
            return Array.Empty<string>();
        }

        // Trims each part, drops empty parts, upper-cases with the invariant culture, removes
        // duplicates and sorts with the default string comparer, so input order and case do not
        // matter: "wx,ab,,AB" becomes ["AB","WX"].
        return source
            .Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries)
            .Select(part => part.ToUpperInvariant())
            .Distinct()
            .OrderBy(part => part)
            .ToArray();
    }

    /// <summary>
    /// Groups match when every key reference, the normalized WII and CVLL keys, the encryption type
    /// and the date strings are equal; dates are compared as raw strings, so the same date written
    /// in two formats does not match.
    /// </summary>
    public bool Equals(MissionPlanGroup? other)
    {
        if (other is null)
        {
            return false;
        }

        return BTEKShortTitleId == other.BTEKShortTitleId
               && BTEKEditionId == other.BTEKEditionId
               && WKEKShortTitleId == other.WKEKShortTitleId
               && WKEKEditionId == other.WKEKEditionId
               && KS0ShortTitleId == other.KS0ShortTitleId
               && KS0EditionId == other.KS0EditionId
               && MKEKShortTitleId == other.MKEKShortTitleId
               && MKEKEditionId == other.MKEKEditionId
               && EFEKShortTitleId == other.EFEKShortTitleId
               && EFEKEditionId == other.EFEKEditionId
               && GPSShortTitleId == other.GPSShortTitleId
               && GPSEditionId == other.GPSEditionId
               && WIIValueSetKey == other.WIIValueSetKey
               && CVLLValueSetKey == other.CVLLValueSetKey
               && EncryptionType == other.EncryptionType
               && StartDate == other.StartDate
               && EndDate == other.EndDate;
    }

    public override bool Equals(object? obj)
    {
        return Equals(obj as MissionPlanGroup);
    }

    /// <summary>
    /// Hashes exactly the fields Equals compares; a field added to one must be added to the other,
    /// or equal groups could hash differently and be missed by sets and dictionaries.
    /// </summary>
    public override int GetHashCode()
    {
        var hash = new HashCode();
        hash.Add(BTEKShortTitleId);
        hash.Add(BTEKEditionId);
        hash.Add(WKEKShortTitleId);
        hash.Add(WKEKEditionId);
        hash.Add(KS0ShortTitleId);
        hash.Add(KS0EditionId);
        hash.Add(MKEKShortTitleId);
        hash.Add(MKEKEditionId);
        hash.Add(EFEKShortTitleId);
        hash.Add(EFEKEditionId);
        hash.Add(GPSShortTitleId);
        hash.Add(GPSEditionId);
        hash.Add(WIIValueSetKey);
        hash.Add(CVLLValueSetKey);
        hash.Add(EncryptionType);
        hash.Add(StartDate);
        hash.Add(EndDate);
        return hash.ToHashCode();
    }
}
