// Stand-in for load.exe, the outside program that sends a fill file to the device over the COM
// port; it is not rebuilt. It takes the "-name value" arguments LoadExeService builds, reads the
// fill file and prints what it would send: the byte count and a checksum of the bytes (their sum,
// 32 bits). No port is opened. A missing fill file exits with 2.
var options = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
for (int i = 0; i + 1 < args.Length; i += 2)
    options[args[i].TrimStart('-')] = args[i + 1];

string file = options.GetValueOrDefault("files.input8727file", "");
if (!File.Exists(file))
{
    Console.Error.WriteLine($"load stand-in: fill file '{file}' not found.");
    return 2;
}

byte[] data = File.ReadAllBytes(file);
uint checksum = 0;
foreach (byte b in data)
    checksum += b;

Console.WriteLine($"Protocol: {options.GetValueOrDefault("protocol", "ds101")}");
Console.WriteLine($"Would send {data.Length} bytes from {Path.GetFileName(file)}, checksum 0x{checksum:X8}");
return 0;
