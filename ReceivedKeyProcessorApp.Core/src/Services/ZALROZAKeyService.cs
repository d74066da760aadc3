using ReceivedKeyProcessorApp.Core.Contracts;
using ReceivedKeyProcessorApp.Core.Contracts.Services;
using ReceivedKeyProcessorApp.Core.Models;
using System.Collections.Generic;

namespace ReceivedKeyProcessorApp.Core.Services
{
    /// <summary>
    /// Supplies the key types offered for the ZALROZA profile, where Id equals each entry's position.
    /// </summary>
    public class ZALROZAKeyService : IL3HKeyService
    {
        public List<IL3HKey> GetZALROZAKey()
        {
            List<IL3HKey> keys = new();
            ZALROZAKey temp = new() { Key = "BTEK", Id = 0};
            keys.Add(temp);
            temp = new() { Key = "WKEK/WBKEK", Id = 1};
            keys.Add(temp);
            temp = new() { Key = "JA", Id = 2};
            keys.Add(temp);

            return keys;
        }
    }
}
