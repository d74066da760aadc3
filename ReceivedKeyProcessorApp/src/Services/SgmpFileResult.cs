/*
 * Result containers for parsed SGMP key data. A folder result holds the ident metadata plus one
 * result per file, each file result holds its monthly records, and validity is derived upward from
 * records to files to the folder.
 */
namespace ReceivedKeyProcessorApp.Services;

/// <summary>Metadata parsed from SIIDENT.DAT.</summary>
public class SgmpIdentInfo
{
    public string ShortTitle { get; set; } = "";
    public string Edition { get; set; } = "";
    public string Classification { get; set; } = "";
    public bool ChecksumValid { get; set; }
    public string ChecksumHex { get; set; } = "";
    public string Releasability { get; set; } = "";
    public string KeyUsage { get; set; } = "";
    public string KeyFormat { get; set; } = "";
    public string PrimaryBackup { get; set; } = "";
    public string MediaCode { get; set; } = "";
    /// <summary>Crypto net identifier (CNET).</summary>
    public string CnetId { get; set; } = "";
}

/// <summary>Parsed result for one SGMP key file.</summary>
public class SgmpFileParseResult
{
    public string FileName { get; set; } = "";
    public List<SgmpMonthlyRecord> Records { get; set; } = [];
    public List<string> Errors { get; set; } = [];
    /// <summary>
    /// A file with no records counts as invalid even when no errors were logged.
    /// </summary>
    public bool IsValid => Errors.Count == 0 && Records.Count > 0 && Records.All(r => r.ChecksumValid);
}

/// <summary>Parsed result for a full SGMP folder.</summary>
public class SgmpFolderParseResult
{
    public string FolderPath { get; set; } = "";
    public SgmpIdentInfo? Ident { get; set; }
    public List<SgmpFileParseResult> Files { get; set; } = [];
    public List<string> Errors { get; set; } = [];
    /// <summary>
    /// Valid only when the ident is present with a good checksum, at least one file exists and
    /// every file is valid in turn.
    /// </summary>
    public bool IsValid => Ident is not null && Ident.ChecksumValid && Errors.Count == 0 && Files.Count > 0 && Files.All(f => f.IsValid);
    public int TotalMonthlyRecords => Files.Sum(f => f.Records.Count);
}
