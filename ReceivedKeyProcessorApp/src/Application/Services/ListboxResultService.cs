using ReceivedKeyProcessorApp.Application.Contracts.Services;

namespace ReceivedKeyProcessorApp.Application.Services;

/// <summary>
/// Implements a contract that has no members, so there is nothing here to supply.
/// </summary>
public class ListboxResultService : IListboxResultService
{
}
