/*
 * Plain settable model behind IBaudRate, pairing a text value with an integer identifier.
 */
using ReceivedKeyProcessorApp.Domain.Contracts;

namespace ReceivedKeyProcessorApp.Domain.Models;

public class BaudRate : IBaudRate
{
    public string Num { get; set; }
    public int Id { get; set; }
}
