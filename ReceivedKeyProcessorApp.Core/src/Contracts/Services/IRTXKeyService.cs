/*
 * Supplies the RTXKey entries as a list of IRTXKey items.
 */
using ReceivedKeyProcessorApp.Core.Contracts;

namespace ReceivedKeyProcessorApp.Core.Contracts.Services;

public interface IRTXKeyService
{
    List<IRTXKey> GetRTXKey();
}
