/*
 * Service contract that returns the encryption entries as a list of IEncryption.
 */
using System.Collections.Generic;
using ReceivedKeyProcessorApp.Core.Models;

namespace ReceivedKeyProcessorApp.Core.Services
{
    public interface IEncryptionService
    {
        List<IEncryption> GetEncryption();
    }
}
