/*
 * Supplies the available tag types as a list of ITagType items.
 */
using ReceivedKeyProcessorApp.Core.Contracts;

namespace ReceivedKeyProcessorApp.Core.Contracts.Services;

public interface ITagTypeService
{
    List<ITagType> GetTagTypes();
}
