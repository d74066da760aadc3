namespace ReceivedKeyProcessorApp.Application.Contracts.Services;

/// <summary>
/// Reads an 8727 key file through EKMS2: checks that it converts to key XML, or imports that XML
/// into the database.
/// </summary>
public interface I8727ParsingService
{
    Task<bool> Parse8727FileAsync(string filePath);

    Task<bool> ImportToDatabaseAsync(string filePath);
}
