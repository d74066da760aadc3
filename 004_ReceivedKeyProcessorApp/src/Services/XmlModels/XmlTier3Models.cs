using System.Collections.Generic;
using System.Xml.Serialization;
using ReceivedKeyProcessorApp.Services.XmlModels;

namespace ReceivedKeyProcessorApp.Services.XmlModels;

// ==================== 根节点 ====================
[XmlRoot("Tier3Payload")]
public class XmlTier3Payload
{
    /// <summary>
    /// This is read as an XML double, so "1.5" parses the same way regardless of the machine's
    /// culture.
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
    /// The null! initializer only silences the nullable warning. If the file has no Key element,
    /// this stays null and callers must check it.
    /// </summary>
    [XmlElement("Key")]
    public XmlKey KeyElement { get; set; } = null!;

    /// <summary>
    /// These repeat directly under the root. An absent element yields an empty list, not null.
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
    /// If the KMID element is absent, this stays null despite the null! initializer.
    /// </summary>
    [XmlElement("KMID")]
    public XmlKMID KMID { get; set; } = null!;

    [XmlElement("Edition")]
    public List<XmlEdition> Edition { get; set; } = new();
}
