/*
 * Contract for a baud rate entry: its value as text plus a numeric Id.
 */
namespace ReceivedKeyProcessorApp.Core.Contracts;

public interface IBaudRate
{
    string Num { get; set; }
    int Id { get; set; }
}
