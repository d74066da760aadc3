/*
 * Contract for a baud rate entry with a string Num and an integer Id.
 */
namespace ReceivedKeyProcessorApp.Core.Models
{
    public interface IBaudRate
    {
        string Num { get; set; }
        int Id { get; set; }
    }
}
