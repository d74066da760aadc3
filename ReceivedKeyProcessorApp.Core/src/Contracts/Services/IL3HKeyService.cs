using ReceivedKeyProcessorApp.Core.Contracts;

namespace ReceivedKeyProcessorApp.Core.Contracts.Services;

/// <summary>
/// Supplies the list of ZALROZA key entries.
/// </summary>
public interface IL3HKeyService
{
    List<IL3HKey> GetZALROZAKey();
}
