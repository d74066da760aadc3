/*
 * Plain data classes that XmlSerializer fills from the attributes and child elements of a received
 * XML document, with one class per element shape. Each property is bound to an XML name by its
 * attribute. Int, long and bool values are parsed during deserialization, while dates, identifiers
 * and encoded payloads stay as raw strings. XmlKMID holds a list of XmlKMIDCaveat children, and
 * the other classes carry only scalar values.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ReceivedKeyProcessorApp.Services.XmlModels
{
    /// <summary>
    /// Every numeric attribute must parse as Int32. A value such as "abc", or one above 2147483647,
    /// makes XmlSerializer.Deserialize throw InvalidOperationException instead of skipping the
    /// element. A missing attribute leaves 0.
    /// </summary>
    public class XmlMIDSJTRS
    {
        [XmlAttribute("UID")] public int UID { get; set; }

        [XmlAttribute("AssignedEqUID")] public int AssignedEqUID { get; set; }

        [XmlAttribute("KeyFunction")] public int KeyFunction { get; set; }

        [XmlAttribute("MidsJtrsClassification")]
        public int MidsJtrsClassification { get; set; }

        [XmlAttribute("Compartment")] public int Compartment { get; set; }

        [XmlAttribute("CISAffCryptoDevice")] public int CISAffCryptoDevice { get; set; }

        [XmlAttribute("CISAffAlgorithm")] public int CISAffAlgorithm { get; set; }

        [XmlAttribute("WaveformAff")] public int WaveformAff { get; set; }

        [XmlAttribute("UpdateMethod")] public int UpdateMethod { get; set; }

        [XmlAttribute("UpdateRule")] public int UpdateRule { get; set; }

        [XmlAttribute("SourceTagDataFormat")] public int SourceTagDataFormat { get; set; }

        [XmlAttribute("KeyEffStartTimeRule")] public int KeyEffStartTimeRule { get; set; }

        [XmlAttribute("KeyEffCryptoPeriod")] public int KeyEffCryptoPeriod { get; set; }

        [XmlAttribute("KeyEffControlMethod")] public int KeyEffControlMethod { get; set; }

        [XmlAttribute("UpdateCount")] public int UpdateCount { get; set; }

        /// <summary>
        /// String attributes start as empty, so an absent attribute and one written with no text
        /// both reach later code as "".
        /// </summary>
        [XmlAttribute("SegmentUID")] public string SegmentUID { get; set; } = "";

        [XmlAttribute("AssignedLocationName")] public string AssignedLocationName { get; set; } = "";

        [XmlAttribute("KeySlot")] public string KeySlot { get; set; } = "";

        [XmlAttribute("ECUKEKID")] public string ECUKEKID { get; set; } = "";

        /// <summary>
        /// The start time is kept as text with no date parsing, so a malformed time still
        /// deserializes without error.
        /// </summary>
        [XmlAttribute("KeyEffStartTime")] public string KeyEffStartTime { get; set; } = "";

        [XmlAttribute("WaveformInstanceID")] public string WaveformInstanceID { get; set; } = "";
    }

    /// <summary>
    /// The XmlRoot mapping applies only when this type is the top-level type given to
    /// XmlSerializer. In that case the root element must be EditionCaveats in the CUAS-Primitives
    /// namespace, or Deserialize throws. When the type is used as a member, that member's own
    /// mapping decides the element name.
    /// </summary>
    [XmlRoot("EditionCaveats", Namespace = "CUAS-Primitives")]
    public class XmlEditionCaveats
    {
        [XmlAttribute("Caveat")] public string Caveat { get; set; } = "";
    }

    public class XmlMissionPlan
    {
        /// <summary>
        /// The mission plan values come from child element text, not from attributes as in the
        /// other classes.
        /// </summary>
        [XmlElement("MissionPlanName")] public string MissionPlanName { get; set; } = "";

        /// <summary>
        /// The effective and expiration dates stay strings, so nothing here checks their format or
        /// compares them with each other.
        /// </summary>
        [XmlElement("MissionPlanEffectiveDate")]
        public string MissionPlanEffectiveDate { get; set; } = "";

        [XmlElement("MissionPlanExpirationDate")]
        public string MissionPlanExpirationDate { get; set; } = "";
    }

    /// <summary>
    /// This class has the same shape as XmlEditionCaveats but no root mapping, so its element name
    /// is set by whatever member refers to it.
    /// </summary>
    public class XmlEditionCaveat
    {
        [XmlAttribute("Caveat")] public string Caveat { get; set; } = "";
    }


    public class XmlKMID
    {
        [XmlAttribute("UID")] public int UID { get; set; }

        [XmlAttribute("OperationalClass")] public int OperationalClass { get; set; }

        [XmlAttribute("KeyTypeLevel")] public int KeyTypeLevel { get; set; }

        [XmlAttribute("Releaseable")] public int Releaseable { get; set; }

        /// <summary>
        /// XmlSerializer reads this as xsd:boolean, accepting "true", "false", "1" or "0". Any
        /// other text throws during deserialization.
        /// </summary>
        [XmlAttribute("TestKey")] public bool TestKey { get; set; }

        [XmlAttribute("ALC")] public int ALC { get; set; }

        [XmlAttribute("IssueFillControl")] public int IssueFillControl { get; set; }

        [XmlAttribute("KeyUse")] public int KeyUse { get; set; }

        [XmlAttribute("HandlingRestriction")] public int HandlingRestriction { get; set; }

        [XmlAttribute("EncryptedKeySize")] public int EncryptedKeySize { get; set; }

        [XmlAttribute("KeySource")] public int KeySource { get; set; }

        [XmlAttribute("KeyStatus")] public int KeyStatus { get; set; }

        [XmlAttribute("KeyType")] public int KeyType { get; set; }

        [XmlAttribute("EncryptionType")] public int EncryptionType { get; set; }

        /// <summary>
        /// This is a long, so a value such as 3000000000 parses here where an int attribute would
        /// throw.
        /// </summary>
        [XmlAttribute("RegisterNumber")] public long RegisterNumber { get; set; }

        [XmlAttribute("SegmentType")] public int SegmentType { get; set; }

        [XmlAttribute("SystemInfoBind")] public int SystemInfoBind { get; set; }

        [XmlAttribute("EncryptorSegment")] public int EncryptorSegment { get; set; }

        [XmlAttribute("KMID")] public string KMID { get; set; } = "";

        [XmlAttribute("CurrentUniversal")] public string CurrentUniversal { get; set; } = "";

        [XmlAttribute("NextUniversal")] public string NextUniversal { get; set; } = "";

        [XmlAttribute("PartitionCode")] public string PartitionCode { get; set; } = "";

        [XmlAttribute("DAOCode")] public string DAOCode { get; set; } = "";

        [XmlAttribute("Class6Code")] public string Class6Code { get; set; } = "";

        [XmlAttribute("KeySeedOpAttr")] public string KeySeedOpAttr { get; set; } = "";

        [XmlAttribute("Release")] public string Release { get; set; } = "";

        [XmlAttribute("ExpirationDate")] public string ExpirationDate { get; set; } = "";

        [XmlAttribute("KeyPurpose")] public string KeyPurpose { get; set; } = "";

        [XmlAttribute("EquipmentType")] public string EquipmentType { get; set; } = "";

        [XmlAttribute("AddInfoLine1")] public string AddInfoLine1 { get; set; } = "";

        [XmlAttribute("AddInfoLine2")] public string AddInfoLine2 { get; set; } = "";

        [XmlAttribute("FreeFormID")] public string FreeFormID { get; set; } = "";

        [XmlAttribute("SystemData")] public string SystemData { get; set; } = "";

        [XmlAttribute("TextID")] public string TextID { get; set; } = "";

        [XmlAttribute("EncryptedKey")] public string EncryptedKey { get; set; } = "";

        [XmlAttribute("SegmentName")] public string SegmentName { get; set; } = "";

        [XmlAttribute("SegmentData")] public string SegmentData { get; set; } = "";

        /// <summary>
        /// Hyphenated XML names are not valid C# identifiers, so the attribute maps
        /// "Content-Encoding" onto ContentEncoding.
        /// </summary>
        [XmlAttribute("Content-Encoding")] public string ContentEncoding { get; set; } = "";

        [XmlAttribute("Content-Type")] public string ContentType { get; set; } = "";

        [XmlAttribute("EncryptorShortTitle")] public string EncryptorShortTitle { get; set; } = "";

        [XmlAttribute("EncryptorEdition")] public string EncryptorEdition { get; set; } = "";

        [XmlAttribute("EncryptorRegister")] public string EncryptorRegister { get; set; } = "";

        [XmlAttribute("EncryptorTextID")] public string EncryptorTextID { get; set; } = "";

        /// <summary>
        /// XmlElement on a list binds each repeated KMIDCaveat child element directly, with no
        /// wrapper element. With zero such children the list stays the empty one created here,
        /// never null.
        /// </summary>
        [XmlElement("KMIDCaveat")] public List<XmlKMIDCaveat> KMIDCaveats { get; set; } = new();
    }


    public class XmlKMIDCaveat
    {
        [XmlAttribute("Caveat")] public string Caveat { get; set; } = "";
    }

    /// <summary>
    /// The size attributes are parsed only as ints. Nothing here checks them against the length of
    /// KMID or Data.
    /// </summary>
    public class XmlBenignFillMessage
    {
        [XmlAttribute("UID")] public int UID { get; set; }

        [XmlAttribute("MessageType")] public int MessageType { get; set; }

        [XmlAttribute("KMIDSize")] public int KMIDSize { get; set; }

        [XmlAttribute("PDUSize")] public int PDUSize { get; set; }

        [XmlAttribute("DataSize")] public int DataSize { get; set; }

        [XmlAttribute("TextID")] public string TextID { get; set; } = "";

        [XmlAttribute("LMDKPID")] public string LMDKPID { get; set; } = "";

        [XmlAttribute("DisplayKMID")] public string DisplayKMID { get; set; } = "";

        [XmlAttribute("KMID")] public string KMID { get; set; } = "";

        /// <summary>
        /// This maps the hyphenated "KMIDContent-Encoding" attribute, which is separate from the
        /// ContentEncoding property below.
        /// </summary>
        [XmlAttribute("KMIDContent-Encoding")] public string KMIDContentEncoding { get; set; } = "";

        [XmlAttribute("UniversalID")] public string UniversalID { get; set; } = "";

        [XmlAttribute("TransactionNumber")] public string TransactionNumber { get; set; } = "";

        /// <summary>
        /// Data is held exactly as written in the attribute. No decoding according to
        /// ContentEncoding happens in these classes.
        /// </summary>
        [XmlAttribute("Data")] public string Data { get; set; } = "";

        [XmlAttribute("Content-Encoding")] public string ContentEncoding { get; set; } = "";
    }
}
