/*
 * Service contract that returns the tag type entries as a list of ITagType.
 */
using System.Collections.Generic;
using ReceivedKeyProcessorApp.Core.Models;

namespace ReceivedKeyProcessorApp.Core.Services
{
   public interface ITagTypeService
    {
        List<ITagType> GetTagTypes();
    }
}
