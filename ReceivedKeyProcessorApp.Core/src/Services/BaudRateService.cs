/*
 * Builds a fresh list of three baud-rate choices on each call, a blank entry, 2400 and 9600, with
 * each Id equal to the entry's position.
 */
using ReceivedKeyProcessorApp.Core.Contracts;
using ReceivedKeyProcessorApp.Core.Contracts.Services;
using ReceivedKeyProcessorApp.Core.Models;
using System.Collections.Generic;

namespace ReceivedKeyProcessorApp.Core.Services
{
    public class BaudRateService : IBaudRateService
    {
        public List<IBaudRate> GetBaudRate()
        {
            List<IBaudRate> baudRates = new List<IBaudRate>();
            // Id 0 is a blank entry with an empty Num.
            BaudRate temp = new() { Num = "", Id = 0};
            baudRates.Add(temp);
            temp = new() { Num = "2400", Id = 1};
            baudRates.Add(temp);
            temp = new() { Num = "9600", Id = 2};
            baudRates.Add(temp);

            return baudRates;
        }
    }
}
