/*
 * Holds one baud-rate option as a display string, Num, and its numeric Id.
 */
using ReceivedKeyProcessorApp.Core.Contracts;

namespace ReceivedKeyProcessorApp.Core.Models
{
    public class BaudRate : IBaudRate
    {
        public string Num { get; set; }
        public int Id { get; set; }
    }
}
