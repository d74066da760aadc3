/*
 * Binds the plain Tier3 payload with XmlSerializer. A Tier3Payload root with no namespace holds a
 * Key, mission plans and benign fill messages. The Key holds short titles, which hold a KMID and
 * editions, and editions hold segments. The tree follows the CUAS form, but these elements carry
 * no Namespace, a segment's UID is an int, and its MIDSJTRS records sit inside a wrapper element.
 * XmlEditionBase holds the Edition attributes that both forms read.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using ReceivedKeyProcessorApp.Services.XmlModels;

namespace ReceivedKeyProcessorApp.Services.XmlModels;

// ==================== 根节点 ====================
[XmlRoot("Tier3Payload")]
public class XmlTier3Payload
{
    /// <summary>
    /// The same attributes as the CUAS Tier3Payload, read the same way.
    /// </summary>
    [XmlAttribute("version")]
    public double Version { get; set; }

    [XmlAttribute("timestamp")]
    public string Timestamp { get; set; } = "";

    [XmlAttribute("origin")]
    public string Origin { get; set; } = "";

    [XmlAttribute("destination")]
    public string Destination { get; set; } = "";

    /// <summary>
    /// The null! initializer only silences the nullable warning. When the payload has no Key
    /// element, the property is left null.
    /// </summary>
    [XmlElement("Key")]
    public XmlKey KeyElement { get; set; } = null!;

    /// <summary>
    /// Mission plans exist only in this form. Absent elements leave the list empty, not null.
    /// </summary>
    [XmlElement("MissionPlan")]
    public List<XmlMissionPlan> MissionPlan { get; set; } = new();

    [XmlElement("BenignFillMessage")]
    public List<XmlBenignFillMessage> BenignFillMessage { get; set; } = new();
}

// ==================== Key 节点 ====================
public class XmlKey
{
    [XmlAttribute("IssueDate")]
    public string IssueDate { get; set; } = "";

    /// <summary>
    /// No Namespace is set, so the short titles must be in the same namespace as the root, which
    /// here is none.
    /// </summary>
    [XmlElement("ShortTitle")]
    public List<XmlShortTitle> ShortTitle { get; set; } = new();
}

// ==================== ShortTitle 节点 ====================
public class XmlShortTitle
{
    [XmlAttribute("MaterialType")]
    public int MaterialType { get; set; }

    [XmlAttribute("NationalShortTitle")]
    public string NationalShortTitle { get; set; } = "";

    /// <summary>
    /// Like KeyElement, this is left null when a short title has no KMID element.
    /// </summary>
    [XmlElement("KMID")]
    public XmlKMID KMID { get; set; } = null!;

    [XmlElement("Edition")]
    public List<XmlEdition> Edition { get; set; } = new();
}

// ==================== Edition ====================
/// <summary>
/// The Edition attributes, shared by the Tier3 and the CUAS form of the element. The units are
/// read as text because files may leave them empty; the mapper reads an empty value as 0.
/// </summary>
public class XmlEditionBase
{
    /// <summary>
    /// The Edition attribute binds to EditionName. Every property here is read for both XmlEdition
    /// and XmlEditionInCUAS.
    /// </summary>
    [XmlAttribute("Edition")] public string EditionName { get; set; } = "";
    /// <summary>
    /// These ints throw on empty text, unlike the duration and unit strings below, which accept it.
    /// </summary>
    [XmlAttribute("ALC")] public int ALC { get; set; }
    [XmlAttribute("Classification")] public int Classification { get; set; }
    [XmlAttribute("NATOOwnership")] public int NATOOwnership { get; set; }
    [XmlAttribute("KeyUse")] public int KeyUse { get; set; }
    [XmlAttribute("Register")] public int Register { get; set; }
    [XmlAttribute("EffectiveDate")] public string EffectiveDate { get; set; } = "";
    [XmlAttribute("SupersessionDate")] public string SupersessionDate { get; set; } = "";
    [XmlAttribute("SupersessionDuration")] public string SupersessionDuration { get; set; } = "";
    [XmlAttribute("SupersessionUnits")] public string SupersessionUnits { get; set; } = "";
    [XmlAttribute("CryptoDuration")] public string CryptoDuration { get; set; } = "";
    [XmlAttribute("CryptoUnits")] public string CryptoUnits { get; set; } = "";
}

/// <summary>
/// Carries the Tier3 child lists. Both lists repeat directly under Edition, with no wrapper.
/// </summary>
public class XmlEdition : XmlEditionBase
{
    [XmlElement("Segment")]
    public List<XmlSegment> Segment { get; set; } = new();

    [XmlElement("EditionCaveat")]
    public List<XmlEditionCaveat> EditionCaveats { get; set; } = new();
}

// ==================== Segment ====================
/// <summary>
/// One key segment. Its MIDSJTRS records sit in a MIDSJTRS wrapper element, as in the domain
/// Segment.
/// </summary>
public class XmlSegment
{
    /// <summary>
    /// Parsed as an int, so a UID with letters, which the CUAS form accepts as text, makes
    /// Deserialize throw here.
    /// </summary>
    [XmlAttribute("UID")] public int UID { get; set; }
    [XmlAttribute("KeySource")] public int KeySource { get; set; }
    [XmlAttribute("KeyStatus")] public int KeyStatus { get; set; }
    [XmlAttribute("KeyType")] public int KeyType { get; set; }
    [XmlAttribute("Number")] public int Number { get; set; }
    [XmlAttribute("RegisterNumber")] public long RegisterNumber { get; set; }
    [XmlAttribute("SegmentEffectiveDate")] public string SegmentEffectiveDate { get; set; } = "";
    [XmlAttribute("SegmentExpirationDate")] public string SegmentExpirationDate { get; set; } = "";
    [XmlAttribute("TextID")] public string TextID { get; set; } = "";
    [XmlAttribute("EncryptorSegment")] public int EncryptorSegment { get; set; }
    [XmlAttribute("EncryptedKeySize")] public int EncryptedKeySize { get; set; }
    [XmlAttribute("EncryptedKey")] public string EncryptedKey { get; set; } = "";
    /// <summary>
    /// Bound by its hyphenated attribute name. This form has no Content-Type attribute.
    /// </summary>
    [XmlAttribute("Content-Encoding")] public string ContentEncoding { get; set; } = "";
    [XmlAttribute("EncryptionType")] public int EncryptionType { get; set; }
    [XmlAttribute("SegmentName")] public string SegmentName { get; set; } = "";
    [XmlAttribute("SegmentData")] public string SegmentData { get; set; } = "";
    [XmlAttribute("SegmentType")] public int SegmentType { get; set; }
    [XmlAttribute("Size")] public int Size { get; set; }

    /// <summary>
    /// XmlArray with XmlArrayItem expects a wrapper. For example, Segment &gt; MIDSJTRS &gt;
    /// MIDSJTRS, MIDSJTRS gives two records. Items placed directly under Segment, as in the CUAS
    /// form, would bind to the wrapper with no items.
    /// </summary>
    [XmlArray("MIDSJTRS")]
    [XmlArrayItem("MIDSJTRS")]
    public List<XmlMIDSJTRS> MIDSJTRS { get; set; } = new();
}
