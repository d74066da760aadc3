namespace ReceivedKeyProcessorApp.Domain.Models;

/// <summary>
/// Ownership ids, the keys of the Ownerships seed rows.
/// </summary>
public enum OwnershipType
{
    NA = 0,
    NATO = 1,
    NATO_REL = 2,
    COSMIC = 3,
    COSMIC_REL = 4
}
