/*
 * Service contract whose GetZALROZAKey method returns a list of IL3HKey entries.
 */
using System.Collections.Generic;
using ReceivedKeyProcessorApp.Core.Models;

namespace ReceivedKeyProcessorApp.Core.Services
{
    public interface IL3HKeyService
    {
        List<IL3HKey> GetZALROZAKey();
    }
}
