/*
 * Service contract that returns the IRTXKey entries as a list.
 */
using System.Collections.Generic;
using ReceivedKeyProcessorApp.Core.Models;

namespace ReceivedKeyProcessorApp.Core.Services
{
    public interface IRTXKeyService
    {
        List<IRTXKey> GetRTXKey();
    }
}
