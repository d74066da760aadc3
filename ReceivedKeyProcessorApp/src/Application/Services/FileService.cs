using ReceivedKeyProcessorApp.Application.Contracts.Services;

namespace ReceivedKeyProcessorApp.Application.Services;

public class FileService : IFileService
{
    /// <summary>
    /// File.Exists never throws. Null, empty, malformed or unreadable paths and directory paths all
    /// give false.
    /// </summary>
    public bool FileExists(string filePath) => File.Exists(filePath);
}
