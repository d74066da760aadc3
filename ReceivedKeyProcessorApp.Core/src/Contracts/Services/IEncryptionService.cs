/*
 * Supplies the available encryption choices as a list of IEncryption items.
 */
using System.Collections.Generic;

namespace ReceivedKeyProcessorApp.Core.Contracts.Services
{
    public interface IEncryptionService
    {
        List<IEncryption> GetEncryption();
    }
}
