/*
 * Returns a fresh list of two protocol choices on each call, DS-101 and RS-232, each with a
 * lowercase Alias that drops the hyphen, such as ds101, and an Id equal to its position.
 */
using ReceivedKeyProcessorApp.Core.Contracts;
using ReceivedKeyProcessorApp.Core.Contracts.Services;
using ReceivedKeyProcessorApp.Core.Models;
using System.Collections.Generic;

namespace ReceivedKeyProcessorApp.Core.Services
{
    public class ProtocolService : IProtocolService
    {
        public List<IProtocol> GetProtocols()
        {
            List<IProtocol> protocols = new();
            Protocol temp = new() { Name = "DS-101", Alias = "ds101", Id = 0};
            protocols.Add(temp);
            temp = new() { Name = "RS-232", Alias = "rs232", Id = 1};
            protocols.Add(temp);

            return protocols;
        }
    }
}
