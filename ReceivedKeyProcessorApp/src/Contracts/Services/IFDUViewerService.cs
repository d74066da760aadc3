namespace ReceivedKeyProcessorApp.Contracts.Services;

/// <summary>
/// Service for parsing and comparing FDU tag files
/// </summary>
public interface IFDUViewerService
{
    /// <summary>
    /// Parses 8727 format file and extracts FDU tags
    /// </summary>
    /// <param name="filePath">Path to the 8727 format file</param>
    /// <returns>List of FDU tags found in the file</returns>
    Task<List<ReceivedKeyProcessorApp.Models.FDU>> Parse8727FileAsync(string filePath);

    /// <summary>
    /// Checks if a file has clean 8727 structure
    /// </summary>
    /// <param name="filePath">Path to the file</param>
    /// <returns>True if file has clean 8727 structure</returns>
    Task<bool> HasClean8727StructureAsync(string filePath);

    /// <summary>
    /// Compares two FDU tag files and returns a comparison result
    /// </summary>
    Task<ReceivedKeyProcessorApp.Models.FDUComparisonResult> CompareFilesAsync(string filePath1, string filePath2);

    /// <summary>
    /// Compares two FDU tag files and returns aligned FDU pairs for side-by-side comparison
    /// </summary>
    Task<List<ReceivedKeyProcessorApp.Models.AlignedFDUPair>> CompareFilesWithAlignmentAsync(string filePath1, string filePath2);

    /// <summary>
    /// Gets FDU name from FCI code
    /// </summary>
    string GetFDUName(ushort fci);

    /// <summary>
    /// Checks if data starts with a DS_100_1 tag
    /// </summary>
    bool HasDS100_1Tag(byte[] data);

    /// <summary>
    /// Parses DS_100_1 tag structure
    /// </summary>
    ReceivedKeyProcessorApp.Services.DS100_1_Tag ParseDS100_1Tag(byte[] tagBytes);

    /// <summary>
    /// Validates DS_100_1 tag
    /// </summary>
    (bool isValid, string? errorMessage) ValidateDS100_1Tag(byte[] tagBytes);

    /// <summary>
    /// Extracts TextID from data based on whether DS_100_1 tag is present
    /// </summary>
    string? ExtractTextID(byte[] data, bool hasDS100_1Tag);

    /// <summary>
    /// Extracts key material bytes from FDU data payload
    /// </summary>
    byte[]? ExtractKeyMaterial(byte[] data, bool hasDS100_1Tag);

    /// <summary>
    /// Parses a raw binary tag file and creates FDU tags from it
    /// </summary>
    Task<List<ReceivedKeyProcessorApp.Models.FDU>> ParseRawBinaryTagFileAsync(string filePath);
}
