namespace ReceivedKeyProcessorApp.Services;

/// <summary>
/// Service for managing FDU Viewer state
/// </summary>
public class FDUViewerStateService : ReceivedKeyProcessorApp.Contracts.Services.IFDUViewerStateService
{
    /// <summary>
    /// Indicates whether there is any active state to restore
    /// </summary>
    public bool HasState => HasFile1 || HasFile2 || (FDUs != null && FDUs.Count > 0);
    
    // File 1 state
    /// <summary>
    /// Gets or sets the file path for the first file
    /// </summary>
    public string FilePath1 { get; set; } = string.Empty;
    /// <summary>
    /// Gets or sets the file name for the first file
    /// </summary>
    public string FileName1 { get; set; } = "No file selected";
    /// <summary>
    /// Gets or sets the file size in bytes for the first file
    /// </summary>
    public long FileSize1 { get; set; } = 0;
    /// <summary>
    /// Gets or sets a value indicating whether the first file has been selected
    /// </summary>
    public bool HasFile1 { get; set; } = false;
    
    // File 2 state
    /// <summary>
    /// Gets or sets the file path for the second file
    /// </summary>
    public string FilePath2 { get; set; } = string.Empty;
    /// <summary>
    /// Gets or sets the file name for the second file
    /// </summary>
    public string FileName2 { get; set; } = "No file selected";
    /// <summary>
    /// Gets or sets the file size in bytes for the second file
    /// </summary>
    public long FileSize2 { get; set; } = 0;
    /// <summary>
    /// Gets or sets a value indicating whether the second file has been selected
    /// </summary>
    public bool HasFile2 { get; set; } = false;
    
    // FDU data
    /// <summary>
    /// Gets or sets a value indicating whether the FDU uses raw binary mode
    /// </summary>
    public bool IsRawBinaryMode { get; set; } = false;
    /// <summary>
    /// Gets or sets the list of FDU records
    /// </summary>
    public System.Collections.Generic.List<ReceivedKeyProcessorApp.Models.FDU> FDUs { get; set; } = new();
    /// <summary>
    /// Gets or sets the currently selected FDU record
    /// </summary>
    public ReceivedKeyProcessorApp.Models.FDU? SelectedFDU { get; set; }
    
    /// <summary>
    /// Clears all stored state, resetting files and FDU data to their initial values
    /// </summary>
    public void Clear()
    {
        // Puts every field back to the same values as its initializer, so HasState reads false
        // afterwards. If a property or its default is changed, this method has to be changed to
        // match.
        FilePath1 = string.Empty;
        // The name goes back to the placeholder text rather than empty, the same as the
        // initializer.
        FileName1 = "No file selected";
        FileSize1 = 0;
        HasFile1 = false;
        
        FilePath2 = string.Empty;
        FileName2 = "No file selected";
        FileSize2 = 0;
        HasFile2 = false;
        
        IsRawBinaryMode = false;
        // A new list is assigned here instead of clearing the old one, so a list a caller still
        // holds keeps its records and is no longer the stored state.
        FDUs = new();
        // Cleared together with FDUs so the selection can't point at a record that has been
        // dropped.
        SelectedFDU = null;
    }
}
