/*
 * Service contract that returns the baud rate entries as a list of IBaudRate.
 */
using System.Collections.Generic;
using ReceivedKeyProcessorApp.Core.Models;

namespace ReceivedKeyProcessorApp.Core.Services
{
    public interface IBaudRateService
    {
        List<IBaudRate> GetBaudRate();
    }
}
