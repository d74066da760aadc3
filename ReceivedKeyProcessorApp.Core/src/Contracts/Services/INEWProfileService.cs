/*
 * Supplies the available profiles as a list of INEWProfile items.
 */
using ReceivedKeyProcessorApp.Core.Contracts;

namespace ReceivedKeyProcessorApp.Core.Contracts.Services
{
    public interface INEWProfileService
    {
        List<INEWProfile> GetProfiles();
    }
}
