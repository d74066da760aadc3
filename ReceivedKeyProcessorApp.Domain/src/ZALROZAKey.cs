/*
 * Pairs a Key string with an integer Id, implementing IL3HKey.
 */
using ReceivedKeyProcessorApp.Domain.Contracts;

namespace ReceivedKeyProcessorApp.Domain.Models
{
    public class ZALROZAKey : IL3HKey
    {
        public string Key { get; set; }

        public int Id { get; set; }
    }
}
