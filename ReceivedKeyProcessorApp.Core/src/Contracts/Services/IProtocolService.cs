/*
 * Supplies the available protocols as a list of IProtocol items.
 */
using ReceivedKeyProcessorApp.Core.Contracts;

namespace ReceivedKeyProcessorApp.Core.Contracts.Services;

public interface IProtocolService
{
    List<IProtocol> GetProtocols();
}
