/*
 * Plain settable model behind IEncryption, pairing a name with an integer identifier.
 */
using ReceivedKeyProcessorApp.Domain.Contracts;

namespace ReceivedKeyProcessorApp.Domain.Models;

public class Encryption : IEncryption
{
    public string Name { get; set; }
    public int Id { get; set; }
}
