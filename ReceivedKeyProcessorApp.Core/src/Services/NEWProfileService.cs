using ReceivedKeyProcessorApp.Core.Contracts;
using ReceivedKeyProcessorApp.Core.Contracts.Services;
using ReceivedKeyProcessorApp.Core.Models;
using System.Collections.Generic;

namespace ReceivedKeyProcessorApp.Core.Services
{
    /// <summary>
    /// Supplies the vendor profiles; Alias gives the short code for each, for example "ZALROZA" for Id
    /// 0.
    /// </summary>
    public class NEWProfileService : INEWProfileService
    {
        public List<INEWProfile> GetProfiles()
        {
            List<INEWProfile> newProfiles = new List<INEWProfile>();
            NEWProfile temp = new() { Name = "L3Harris", Alias = "ZALROZA",  Id = 0};
            newProfiles.Add(temp);
            temp = new() { Name = "Collins/Raytheon", Alias = "RTX",  Id = 1};
            newProfiles.Add(temp);
            temp = new() { Name = "AN/PRC-161", Alias = "APC",  Id = 2};
            newProfiles.Add(temp);

            return newProfiles;
        }
    }
}
