using System.Globalization;
using System.Reflection;
using System.Xml.Serialization;
using ReceivedKeyProcessorApp.Domain.Models;

namespace ReceivedKeyProcessorApp.Services.XmlModels;

/// <summary>
/// Turns the XML element classes of a Tier3 file or of a CUAS (Tier2) message into the domain
/// graph Tier3Payload -> Key -> ShortTitle -> Edition -> Segment that KeyContext stores. The new
/// rows carry id 0; EF Core numbers them on save.
/// </summary>
public static class XmlToDomainMapper
{
    public static Tier3Payload MapToDomain(XmlTier3Payload xml) =>
        MapPayload(xml, xml.KeyElement?.IssueDate,
            xml.KeyElement?.ShortTitle.Select(shortTitle => MapToDomain(shortTitle, 0)), xml.BenignFillMessage);

    public static ShortTitle MapToDomain(XmlShortTitle xml, int keyId) =>
        MapShortTitle(xml, keyId, xml.KMID == null ? null : MapKmid(xml.KMID, xml.KMID.KMID, xml.KMID.KMIDCaveats),
            xml.Edition.Select(edition => MapToDomain(edition, 0)));

    public static Edition MapToDomain(XmlEdition xml, int shortTitleId) =>
        MapEdition(xml, shortTitleId, xml.Segment.Select(segment => MapSegment(segment, segment.MIDSJTRS)), xml.EditionCaveats);

    /// <summary>
    /// A CUAS message carries one payload; it is marked PayloadFormat 1 (Tier2). A message without
    /// a payload gives an empty list.
    /// </summary>
    public static List<Tier3Payload> ConvertTier2PayloadToDomainModels(XmlCUASMessage? message)
    {
        var xml = message?.Tier3Payload;
        if (xml == null)
            return new List<Tier3Payload>();

        var payload = MapPayload(xml, xml.KeyElement?.IssueDate, xml.KeyElement?.ShortTitle.Select(shortTitle =>
            MapShortTitle(shortTitle, 0,
                shortTitle.KMID == null ? null : MapKmid(shortTitle.KMID, shortTitle.KMID.KMID, shortTitle.KMID.KMIDCaveats),
                shortTitle.Edition.Select(edition => MapEdition(edition, 0,
                    edition.Segment.Select(segment => MapSegment(segment, segment.MIDSJTRS)), edition.EditionCaveats)))),
            xml.BenignFillMessage);
        payload.PayloadFormat = 1;
        return new List<Tier3Payload> { payload };
    }

    private static Tier3Payload MapPayload(object xml, string? issueDate, IEnumerable<ShortTitle>? shortTitles,
        IEnumerable<XmlBenignFillMessage> benignFillMessages)
    {
        var payload = CopyAttributes<Tier3Payload>(xml);
        // These columns are NOT NULL, and the XML carries no payload name or data.
        payload.PayloadName = "";
        payload.PayloadData = "";
        payload.CreatedDate = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
        payload.Key = new Key { IssueDate = issueDate ?? "", ShortTitle = shortTitles?.ToList() ?? new List<ShortTitle>() };
        payload.BenignFillMessage = benignFillMessages.Select(CopyAttributes<BenignFillMessage>).ToList();
        return payload;
    }

    private static ShortTitle MapShortTitle(object xml, int keyId, KMID? kmid, IEnumerable<Edition> editions)
    {
        var shortTitle = CopyAttributes<ShortTitle>(xml);
        shortTitle.KeyId = keyId;
        shortTitle.KMID = kmid!;
        shortTitle.Edition = editions.ToList();
        return shortTitle;
    }

    /// <summary>
    /// The KMID attribute lands in KMIDValue, as a member may not share its class's name.
    /// </summary>
    private static KMID MapKmid(object xml, string kmidValue, IEnumerable<object> caveats)
    {
        var kmid = CopyAttributes<KMID>(xml);
        kmid.KMIDValue = kmidValue;
        kmid.KMIDCaveats = caveats.Select(CopyAttributes<KMIDCaveat>).ToList();
        return kmid;
    }

    private static Edition MapEdition(XmlEditionBase xml, int shortTitleId, IEnumerable<Segment> segments, IEnumerable<object> caveats)
    {
        var edition = CopyAttributes<Edition>(xml);
        edition.ShortTitleId = shortTitleId;
        edition.Segment = segments.ToList();
        edition.EditionCaveats = caveats.Select(CopyAttributes<EditionCaveat>).ToList();
        return edition;
    }

    private static Segment MapSegment(object xml, IEnumerable<object> midsJtrs)
    {
        var segment = CopyAttributes<Segment>(xml);
        // The column is NOT NULL and key XML carries no hash; SgmpImportService stores the same.
        segment.SegmentHash = Array.Empty<byte>();
        segment.MIDSJTRS = midsJtrs.Select(CopyAttributes<MIDSJTRS>).ToList();
        return segment;
    }

    /// <summary>
    /// Copies each XML attribute of <paramref name="xml"/> to the domain property of the same name.
    /// Text read for a number column is parsed, and empty or unreadable text leaves the column at
    /// 0; a char column takes the first letter. Child elements are mapped by the callers.
    /// </summary>
    private static T CopyAttributes<T>(object xml) where T : new()
    {
        var item = new T();
        foreach (PropertyInfo from in xml.GetType().GetProperties())
        {
            PropertyInfo? to = typeof(T).GetProperty(from.Name);
            object? value = from.GetValue(xml);
            if (to == null || !to.CanWrite || value == null || !from.IsDefined(typeof(XmlAttributeAttribute)))
                continue;

            if (!to.PropertyType.IsInstanceOfType(value))
                value = value is string text ? ConvertText(text, Nullable.GetUnderlyingType(to.PropertyType) ?? to.PropertyType) : null;
            if (value != null)
                to.SetValue(item, value);
        }
        return item;
    }

    private static object? ConvertText(string text, Type type)
    {
        if (type == typeof(char))
            return text.Length > 0 ? text[0] : null;
        return decimal.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out decimal number)
            ? Convert.ChangeType(number, type, CultureInfo.InvariantCulture)
            : null;
    }
}
