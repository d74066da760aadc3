/*
 * Service contract for key type entries, which RKeyTypeService implements with a fixed list.
 */
using System.Collections.Generic;
using ReceivedKeyProcessorApp.Core.Models;

namespace ReceivedKeyProcessorApp.Core.Services
{
    public interface IRKeyTypeService
    {
        List<IRKeyType> GetRKeyType();

    }
}
