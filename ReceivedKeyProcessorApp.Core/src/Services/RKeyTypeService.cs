/*
 * Returns a hard-coded list of two key types, Generic and NEW, built fresh on each call so callers
 * may change it without affecting later calls.
 */
using System;
using System.Collections.Generic;
using ReceivedKeyProcessorApp.Core.Models;

namespace ReceivedKeyProcessorApp.Core.Services
{
    public class RKeyTypeService : IRKeyTypeService
    {
        public List<IRKeyType> GetRKeyType()
        {
            List<IRKeyType> keyTypes = new List<IRKeyType>();

            // Ids follow insertion order, so Id 0 sits at index 0 and Id 1 at index 1.
            RKeyType key = new RKeyType()
            {
                Type = "Generic",
                Id = 0,
            };
            keyTypes.Add(key);

            key = new RKeyType()
            {
                Type = "NEW",
                Id = 1,
            };
            keyTypes.Add(key);

            return keyTypes;
        }
    }
}
