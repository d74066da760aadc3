/*
 * Binds the CUAS message form with XmlSerializer. A CUASMessage root holds one Tier3Payload, whose
 * Key holds short titles. Each short title has an optional KMID and a list of editions, and each
 * edition holds segments with their MIDSJTRS records and caveats. Every element below Key is bound
 * only when it has the same name, case for case, and sits in the CUAS-Primitives namespace. An
 * element of that name in another namespace is skipped, so the matching list stays empty. An
 * attribute missing from the file leaves 0, false or the "" initializer, and a missing single
 * element leaves null.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ReceivedKeyProcessorApp.Services.XmlModels;

// ==================== 段记录 ====================
public class XmlSegmentInCUAS
{
    /// <summary>
    /// Each int attribute is parsed as an XML integer. A missing attribute leaves 0, but an empty
    /// or non-numeric value such as KeyStatus="" makes Deserialize throw for the whole message.
    /// </summary>
    [XmlAttribute("KeySource")]
    public int KeySource { get; set; }

    [XmlAttribute("KeyStatus")]
    public int KeyStatus { get; set; }

    [XmlAttribute("KeyType")]
    public int KeyType { get; set; }

    /// <summary>
    /// Here the segment UID is read as text. The Tier3 XmlSegment reads it as an int, and
    /// XmlMIDSJTRSInCUAS.SegmentUID is text as well.
    /// </summary>
    [XmlAttribute("UID")]
    public string UID { get; set; } = "";

    [XmlAttribute("Number")]
    public int Number { get; set; }

    /// <summary>
    /// Dates are kept as raw text, so no format check happens while binding and any string,
    /// including an empty one, is accepted.
    /// </summary>
    [XmlAttribute("SegmentEffectiveDate")]
    public string SegmentEffectiveDate { get; set; } = "";

    [XmlAttribute("SegmentExpirationDate")]
    public string SegmentExpirationDate { get; set; } = "";

    [XmlAttribute("EncryptorSegment")]
    public int EncryptorSegment { get; set; }

    [XmlAttribute("EncryptedKeySize")]
    public int EncryptedKeySize { get; set; }

    /// <summary>
    /// Read as a long, so register numbers above the int range still bind.
    /// </summary>
    [XmlAttribute("RegisterNumber")]
    public long RegisterNumber { get; set; }

    [XmlAttribute("TextID")]
    public string TextID { get; set; } = "";

    [XmlAttribute("SegmentType")]
    public int SegmentType { get; set; }

    [XmlAttribute("EncryptionType")]
    public int EncryptionType { get; set; }

    [XmlAttribute("EncryptorRegister")]
    public string EncryptorRegister { get; set; } = "";

    [XmlAttribute("EncryptorShortTitle")]
    public string EncryptorShortTitle { get; set; } = "";

    [XmlAttribute("EncryptorEdition")]
    public string EncryptorEdition { get; set; } = "";

    [XmlAttribute("SystemInfoBind")]
    public int SystemInfoBind { get; set; }

    [XmlAttribute("EncryptorTextID")]
    public string EncryptorTextID { get; set; } = "";

    [XmlAttribute("Size")]
    public int Size { get; set; }

    /// <summary>
    /// The key material and SegmentData are kept as the attribute text and are not decoded at this
    /// layer.
    /// </summary>
    [XmlAttribute("EncryptedKey")]
    public string EncryptedKey { get; set; } = "";

    [XmlAttribute("SegmentName")]
    public string SegmentName { get; set; } = "";

    [XmlAttribute("SegmentData")]
    public string SegmentData { get; set; } = "";

    /// <summary>
    /// The attribute names contain a hyphen, which a C# name cannot, so the XmlAttribute name is
    /// what ties them to these properties.
    /// </summary>
    [XmlAttribute("Content-Encoding")]
    public string ContentEncoding { get; set; } = "";

    [XmlAttribute("Content-Type")]
    public string ContentType { get; set; } = "";

    /// <summary>
    /// XmlElement on a list means the records are repeated directly under Segment, with no wrapper.
    /// For example, two sibling MIDSJTRS elements give a count of 2. If a wrapper MIDSJTRS with
    /// MIDSJTRS children were sent instead, as in the Tier3 form, the wrapper itself would bind as
    /// one record with default values and its children would be skipped.
    /// </summary>
    [XmlElement("MIDSJTRS", Namespace = "CUAS-Primitives")]
    public List<XmlMIDSJTRSInCUAS> MIDSJTRS { get; set; } = new();
}

// ==================== MIDS JTRS ====================
public class XmlMIDSJTRSInCUAS
{
    /// <summary>
    /// The record's own UID is an int, while SegmentUID is text, matching the text UID of
    /// XmlSegmentInCUAS.
    /// </summary>
    [XmlAttribute("UID")]
    public int UID { get; set; }

    [XmlAttribute("SegmentUID")]
    public string SegmentUID { get; set; } = "";

    [XmlAttribute("AssignedEqUID")]
    public int AssignedEqUID { get; set; }

    [XmlAttribute("AssignedLocationName")]
    public string AssignedLocationName { get; set; } = "";

    [XmlAttribute("KeySlot")]
    public string KeySlot { get; set; } = "";

    [XmlAttribute("KeyFunction")]
    public int KeyFunction { get; set; }

    [XmlAttribute("ECUKEKID")]
    public string ECUKEKID { get; set; } = "";

    [XmlAttribute("MidsJtrsClassification")]
    public int MidsJtrsClassification { get; set; }

    [XmlAttribute("Compartment")]
    public int Compartment { get; set; }

    [XmlAttribute("CISAffCryptoDevice")]
    public int CISAffCryptoDevice { get; set; }

    [XmlAttribute("CISAffAlgorithm")]
    public int CISAffAlgorithm { get; set; }

    [XmlAttribute("WaveformAff")]
    public int WaveformAff { get; set; }

    [XmlAttribute("UpdateMethod")]
    public int UpdateMethod { get; set; }

    [XmlAttribute("UpdateRule")]
    public int UpdateRule { get; set; }

    [XmlAttribute("SourceTagDataFormat")]
    public int SourceTagDataFormat { get; set; }

    /// <summary>
    /// The start time is text and is not parsed here. The rule, crypto period and control method
    /// beside it are plain ints.
    /// </summary>
    [XmlAttribute("KeyEffStartTime")]
    public string KeyEffStartTime { get; set; } = "";

    [XmlAttribute("KeyEffStartTimeRule")]
    public int KeyEffStartTimeRule { get; set; }

    [XmlAttribute("KeyEffCryptoPeriod")]
    public int KeyEffCryptoPeriod { get; set; }

    [XmlAttribute("KeyEffControlMethod")]
    public int KeyEffControlMethod { get; set; }

    [XmlAttribute("WaveformInstanceID")]
    public string WaveformInstanceID { get; set; } = "";

    [XmlAttribute("UpdateCount")]
    public int UpdateCount { get; set; }
}

// ==================== 版本描述 Caveat ====================
public class XmlEditionCaveatInCUAS
{
    /// <summary>
    /// An edition may carry any number of these. Each one holds only its Caveat text.
    /// </summary>
    [XmlAttribute("Caveat")]
    public string Caveat { get; set; } = "";
}

// ==================== KMID ====================
public class XmlKMIDInCUAS
{
    [XmlAttribute("UID")]
    public int UID { get; set; }

    /// <summary>
    /// Unlike the MIDSJTRS UID, the KMID value itself is text, so leading zeros or letters are kept
    /// as written.
    /// </summary>
    [XmlAttribute("KMID")]
    public string KMID { get; set; } = "";

    [XmlAttribute("OperationalClass")]
    public int OperationalClass { get; set; }

    [XmlAttribute("CurrentUniversal")]
    public string CurrentUniversal { get; set; } = "";

    [XmlAttribute("NextUniversal")]
    public string NextUniversal { get; set; } = "";

    [XmlAttribute("PartitionCode")]
    public string PartitionCode { get; set; } = "";

    [XmlAttribute("KeyTypeLevel")]
    public int KeyTypeLevel { get; set; }

    [XmlAttribute("DAOCode")]
    public string DAOCode { get; set; } = "";

    [XmlAttribute("Class6Code")]
    public string Class6Code { get; set; } = "";

    [XmlAttribute("Releaseable")]
    public int Releaseable { get; set; }

    [XmlAttribute("KeySeedOpAttr")]
    public string KeySeedOpAttr { get; set; } = "";

    /// <summary>
    /// Parsed as an XML boolean, so only true, false, 1 or 0 are accepted. A missing attribute
    /// leaves false.
    /// </summary>
    [XmlAttribute("TestKey")]
    public bool TestKey { get; set; }

    [XmlAttribute("ALC")]
    public int ALC { get; set; }

    [XmlAttribute("IssueFillControl")]
    public int IssueFillControl { get; set; }

    [XmlAttribute("Release")]
    public string Release { get; set; } = "";

    [XmlAttribute("ExpirationDate")]
    public string ExpirationDate { get; set; } = "";

    [XmlAttribute("KeyPurpose")]
    public string KeyPurpose { get; set; } = "";

    [XmlAttribute("EquipmentType")]
    public string EquipmentType { get; set; } = "";

    [XmlAttribute("KeyUse")]
    public int KeyUse { get; set; }

    [XmlAttribute("HandlingRestriction")]
    public int HandlingRestriction { get; set; }

    [XmlAttribute("AddInfoLine1")]
    public string AddInfoLine1 { get; set; } = "";

    [XmlAttribute("AddInfoLine2")]
    public string AddInfoLine2 { get; set; } = "";

    [XmlAttribute("FreeFormID")]
    public string FreeFormID { get; set; } = "";

    [XmlAttribute("SystemData")]
    public string SystemData { get; set; } = "";

    [XmlAttribute("EncryptedKeySize")]
    public int EncryptedKeySize { get; set; }

    [XmlAttribute("TextID")]
    public string TextID { get; set; } = "";

    [XmlAttribute("KeySource")]
    public int KeySource { get; set; }

    [XmlAttribute("KeyStatus")]
    public int KeyStatus { get; set; }

    [XmlAttribute("KeyType")]
    public int KeyType { get; set; }

    [XmlAttribute("EncryptedKey")]
    public string EncryptedKey { get; set; } = "";

    [XmlAttribute("EncryptionType")]
    public int EncryptionType { get; set; }

    /// <summary>
    /// A long, as on the segment record.
    /// </summary>
    [XmlAttribute("RegisterNumber")]
    public long RegisterNumber { get; set; }

    [XmlAttribute("SegmentType")]
    public int SegmentType { get; set; }

    [XmlAttribute("SegmentName")]
    public string SegmentName { get; set; } = "";

    [XmlAttribute("SegmentData")]
    public string SegmentData { get; set; } = "";

    [XmlAttribute("Content-Encoding")]
    public string ContentEncoding { get; set; } = "";

    [XmlAttribute("Content-Type")]
    public string ContentType { get; set; } = "";

    [XmlAttribute("SystemInfoBind")]
    public int SystemInfoBind { get; set; }

    [XmlAttribute("EncryptorSegment")]
    public int EncryptorSegment { get; set; }

    [XmlAttribute("EncryptorShortTitle")]
    public string EncryptorShortTitle { get; set; } = "";

    [XmlAttribute("EncryptorEdition")]
    public string EncryptorEdition { get; set; } = "";

    [XmlAttribute("EncryptorRegister")]
    public string EncryptorRegister { get; set; } = "";

    [XmlAttribute("EncryptorTextID")]
    public string EncryptorTextID { get; set; } = "";

    /// <summary>
    /// KMIDCaveat elements repeat directly under KMID in the CUAS-Primitives namespace, with no
    /// wrapper element.
    /// </summary>
    [XmlElement("KMIDCaveat", Namespace = "CUAS-Primitives")]
    public List<XmlKMIDCaveatInCUAS> KMIDCaveats { get; set; } = new();
}

// ==================== KMID Caveat ====================
public class XmlKMIDCaveatInCUAS
{
    [XmlAttribute("Caveat")]
    public string Caveat { get; set; } = "";
}

// ==================== CUAS message ====================
/// <summary>
/// A Tier2 (CUAS) file: one Tier3 payload whose short titles and everything below them are CUAS
/// primitives.
/// </summary>
[XmlRoot("CUASMessage", Namespace = "CUAS-Messages")]
public class XmlCUASMessage
{
    /// <summary>
    /// Nullable because a CUASMessage without a Tier3Payload element still deserializes, leaving
    /// this null.
    /// </summary>
    [XmlElement("Tier3Payload")]
    public XmlTier3PayloadInCUAS? Tier3Payload { get; set; }
}

public class XmlTier3PayloadInCUAS
{
    /// <summary>
    /// Parsed as an XML double, which uses a dot as the decimal separator whatever the machine
    /// culture is.
    /// </summary>
    [XmlAttribute("version")] public double Version { get; set; }
    [XmlAttribute("timestamp")] public string Timestamp { get; set; } = "";
    [XmlAttribute("origin")] public string Origin { get; set; } = "";
    [XmlAttribute("destination")] public string Destination { get; set; } = "";

    /// <summary>
    /// Left null when the payload has no Key element. This payload type has no MissionPlan member,
    /// so MissionPlan elements in a CUAS file are not bound.
    /// </summary>
    [XmlElement("Key")]
    public XmlKeyInCUAS? KeyElement { get; set; }

    /// <summary>
    /// Uses the same XmlBenignFillMessage type as the Tier3 form, with no Namespace of its own.
    /// </summary>
    [XmlElement("BenignFillMessage")]
    public List<XmlBenignFillMessage> BenignFillMessage { get; set; } = new();
}

public class XmlKeyInCUAS
{
    [XmlAttribute("IssueDate")] public string IssueDate { get; set; } = "";

    /// <summary>
    /// Short titles repeat directly under Key. Each one must be in the CUAS-Primitives namespace to
    /// be read.
    /// </summary>
    [XmlElement("ShortTitle", Namespace = "CUAS-Primitives")]
    public List<XmlShortTitleInCUAS> ShortTitle { get; set; } = new();
}

public class XmlShortTitleInCUAS
{
    [XmlAttribute("MaterialType")] public int MaterialType { get; set; }
    [XmlAttribute("NationalShortTitle")] public string NationalShortTitle { get; set; } = "";

    /// <summary>
    /// A single nullable KMID per short title. It stays null when the short title has none.
    /// </summary>
    [XmlElement("KMID", Namespace = "CUAS-Primitives")]
    public XmlKMIDInCUAS? KMID { get; set; }

    [XmlElement("Edition", Namespace = "CUAS-Primitives")]
    public List<XmlEditionInCUAS> Edition { get; set; } = new();
}

/// <summary>
/// The Edition attributes come from XmlEditionBase, so only the child lists differ from the Tier3
/// XmlEdition.
/// </summary>
public class XmlEditionInCUAS : XmlEditionBase
{
    /// <summary>
    /// Segments and caveats repeat directly under Edition, with no wrapper element.
    /// </summary>
    [XmlElement("Segment", Namespace = "CUAS-Primitives")]
    public List<XmlSegmentInCUAS> Segment { get; set; } = new();

    [XmlElement("EditionCaveat", Namespace = "CUAS-Primitives")]
    public List<XmlEditionCaveatInCUAS> EditionCaveats { get; set; } = new();
}
