/*
 * Returns a new list of the two encryption choices on each call, AES with Id 0 and ACC with Id 1;
 * unlike the baud-rate list, it has no blank first entry.
 */
using ReceivedKeyProcessorApp.Core.Contracts;
using ReceivedKeyProcessorApp.Core.Contracts.Services;
using ReceivedKeyProcessorApp.Core.Models;
using System.Collections.Generic;

namespace ReceivedKeyProcessorApp.Core.Services
{
    public class EncryptionService : IEncryptionService
    {
        public List<IEncryption> GetEncryption()
        {
            List<IEncryption> encryptions = new List<IEncryption>();
            Encryption temp = new() { Name = "AES", Id = 0};
            encryptions.Add(temp);
            temp = new() { Name = "ACC", Id = 1};
            encryptions.Add(temp);

            return encryptions;
        }
    }
}
