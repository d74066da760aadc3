// Stand-in for EKMS2.exe, the outside program that drives the fill device; it is not rebuilt.
// It takes the "-name value" arguments that MainViewModel.BuildArgumentList and EKMS2Service
// write. The read-from-file task needs no device: it walks the FDUs of the input 8727 file
// (2-byte FCI and 2-byte length, big-endian, then the data) and writes Tier3 key XML with one
// segment per FDU under a short title named after the file. Every other task needs the device,
// so it reports that none is attached and exits with 1.
using System.Xml.Linq;

var options = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
for (int i = 0; i + 1 < args.Length; i += 2)
    options[args[i].TrimStart('-')] = args[i + 1];

string task = options.GetValueOrDefault("tasks", "");
if (!task.Equals("readfdusfromfile", StringComparison.OrdinalIgnoreCase))
{
    Console.Error.WriteLine($"EKMS2 stand-in: task '{task}' needs the fill device, and no fill device is attached.");
    return 1;
}

string input = options.GetValueOrDefault("files.input8727file", "");
if (!File.Exists(input))
{
    Console.Error.WriteLine($"EKMS2 stand-in: input file '{input}' not found.");
    return 2;
}

byte[] data = File.ReadAllBytes(input);
var segments = new List<XElement>();
for (int offset = 0; offset + 4 <= data.Length;)
{
    int fci = (data[offset] << 8) | data[offset + 1];
    int length = (data[offset + 2] << 8) | data[offset + 3];
    if (offset + 4 + length > data.Length)
        break;
    segments.Add(new XElement("Segment",
        new XAttribute("Number", segments.Count + 1),
        new XAttribute("KeyType", 0),
        new XAttribute("KeyStatus", 0),
        new XAttribute("SegmentName", $"FDU {segments.Count + 1} (FCI 0x{fci:X4})"),
        new XAttribute("EncryptedKeySize", length),
        new XAttribute("Size", length),
        new XAttribute("EncryptedKey", Convert.ToBase64String(data, offset + 4, length))));
    offset += 4 + length;
}
if (segments.Count == 0)
{
    Console.Error.WriteLine($"EKMS2 stand-in: no complete FDU in '{input}'.");
    return 3;
}

var xml = new XElement("Tier3Payload",
    new XAttribute("version", "1.0"),
    new XAttribute("timestamp", DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ")),
    new XAttribute("origin", "EKMS2"),
    new XAttribute("destination", "TIER3"),
    new XElement("Key",
        new XAttribute("IssueDate", DateTime.UtcNow.ToString("yyyy-MM-dd")),
        new XElement("ShortTitle",
            new XAttribute("MaterialType", 2),
            new XAttribute("NationalShortTitle", Path.GetFileName(input).Split('.')[0].ToUpperInvariant()),
            new XElement("Edition",
                new XAttribute("Edition", "A"),
                new XAttribute("ALC", 1),
                new XAttribute("Classification", 1),
                new XAttribute("NATOOwnership", 0),
                new XAttribute("KeyUse", 0),
                segments))));

string outputPath = options.GetValueOrDefault("files.outputpath", ".");
Directory.CreateDirectory(outputPath);
string output = Path.Combine(outputPath, options.GetValueOrDefault("files.outputtier3xml", "~keys.xml"));
xml.Save(output);
Console.WriteLine($"Read {segments.Count} FDU(s) from {input}");
Console.WriteLine($"Wrote {output}");
Console.WriteLine("Operation completed successfully.");
return 0;
