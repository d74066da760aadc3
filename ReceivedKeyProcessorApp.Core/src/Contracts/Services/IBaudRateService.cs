/*
 * Returns the list of baud rate entries as IBaudRate items.
 */
using ReceivedKeyProcessorApp.Core.Contracts;

namespace ReceivedKeyProcessorApp.Core.Contracts.Services;

public interface IBaudRateService
{
    List<IBaudRate> GetBaudRate();
}
