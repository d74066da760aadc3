/*
 * Reads, saves or deletes a value of type T, addressed by a folder path and a file name.
 */
namespace ReceivedKeyProcessorApp.Core.Contracts.Services;

public interface IFileService
{
    T Read<T>(string folderPath, string fileName);

    void Save<T>(string folderPath, string fileName, T content);

    void Delete(string folderPath, string fileName);
}
