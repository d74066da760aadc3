/*
 * Service contract that returns the profile entries as a list of INEWProfile.
 */
using System.Collections.Generic;
using ReceivedKeyProcessorApp.Core.Models;

namespace ReceivedKeyProcessorApp.Core.Services
{
    public interface INEWProfileService
    {
        List<INEWProfile> GetProfiles();
    }
}
