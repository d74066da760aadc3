/*
 * Holds one encryption choice as a display Name and its Id.
 */
using ReceivedKeyProcessorApp.Core.Contracts;

namespace ReceivedKeyProcessorApp.Core.Models
{
    public class Encryption : IEncryption
    {
        public string Name { get; set; }
        public int Id { get; set; }
    }
}
