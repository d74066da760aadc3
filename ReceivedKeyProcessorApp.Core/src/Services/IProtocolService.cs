/*
 * Service contract that returns the protocol entries as a list of IProtocol.
 */
using System.Collections.Generic;
using ReceivedKeyProcessorApp.Core.Models;

namespace ReceivedKeyProcessorApp.Core.Services
{
    public interface IProtocolService
    {
        List<IProtocol> GetProtocols();
    }
}
