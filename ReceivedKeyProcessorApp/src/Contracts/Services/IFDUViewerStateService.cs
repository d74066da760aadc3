/*
 * Contract for FDU Viewer page state: two file slots, each with path, name, size and a presence
 * flag, plus a raw-binary mode flag, the parsed FDU list, the selected FDU, HasState and Clear.
 */
using ReceivedKeyProcessorApp.Models;

namespace ReceivedKeyProcessorApp.Contracts.Services;

/// <summary>
/// Service for managing state of FDU Viewer page
/// </summary>
public interface IFDUViewerStateService
{
    bool HasState { get; }
    
    string? FilePath1 { get; set; }
    string? FileName1 { get; set; }
    long FileSize1 { get; set; }
    bool HasFile1 { get; set; }
    
    string? FilePath2 { get; set; }
    string? FileName2 { get; set; }
    long FileSize2 { get; set; }
    bool HasFile2 { get; set; }
    
    bool IsRawBinaryMode { get; set; }
    
    List<FDU>? FDUs { get; set; }
    FDU? SelectedFDU { get; set; }
    
    void Clear();
}
