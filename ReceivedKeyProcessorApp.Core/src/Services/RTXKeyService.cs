/*
 * Returns a fresh list of five key types on each call, BTEK, WBKEK, KS0, KS1 and WIKS, with Id
 * running from 0 to 4 in list order, so each Id also matches its index in the list.
 */
using ReceivedKeyProcessorApp.Core.Contracts;
using ReceivedKeyProcessorApp.Core.Contracts.Services;
using ReceivedKeyProcessorApp.Core.Models;
using System.Collections.Generic;

namespace ReceivedKeyProcessorApp.Core.Services
{
    public class RTXKeyService : IRTXKeyService
    {
        public List<IRTXKey> GetRTXKey()
        {
            List<IRTXKey> keys = new();
            RTXKey temp = new() {Key = "BTEK", Id = 0};
            keys.Add(temp);
            temp = new() { Key = "WBKEK", Id = 1};
            keys.Add(temp);
            temp = new() { Key = "KS0", Id = 2};
            keys.Add(temp);
            temp = new() { Key = "KS1", Id = 3};
            keys.Add(temp);
            temp = new() { Key = "WIKS", Id = 4};
            keys.Add(temp);

            return keys;
        }
    }
}
