namespace ReceivedKeyProcessorApp.Application.Contracts.Services;

public interface IFileService
{
    /// <summary>
    /// A true result can go stale before the caller opens the file.
    /// </summary>
    bool FileExists(string filePath);
}
