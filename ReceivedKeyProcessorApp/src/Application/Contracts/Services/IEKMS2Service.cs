namespace ReceivedKeyProcessorApp.Application.Contracts.Services;

/// <summary>
/// Runs EKMS2.exe, the program that drives the fill device, for work that needs no device.
/// </summary>
public interface IEKMS2Service
{
    /// <summary>
    /// Runs EKMS2's read-from-file task on an 8727 file and returns the path of the key XML it
    /// wrote to a temp folder, or null when it wrote none.
    /// </summary>
    Task<string?> ConvertBinaryToXmlAsync(string filePath8727);

    /// <summary>
    /// Overwrites a file with zeros and deletes it; a path that is gone is left alone.
    /// </summary>
    Task ZeroizeFileAsync(string filePath);
}
