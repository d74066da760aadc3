/*
 * Contract for a key type entry, a Type string and integer Id, implemented by RKeyType.
 */
using System;

namespace ReceivedKeyProcessorApp.Core.Models
{
    public interface IRKeyType
    {
        string Type { get; set; }
        int Id { get; set; }
    }
}
