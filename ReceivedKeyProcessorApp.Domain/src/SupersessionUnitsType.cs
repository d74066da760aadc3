namespace ReceivedKeyProcessorApp.Domain.Models;

/// <summary>
/// Supersession unit ids, numbered as the CryptoUnits rows.
/// </summary>
public enum SupersessionUnitsType
{
    Days = 0,
    Weeks = 1,
    Months = 2,
    Years = 3,
    Irregular = 4
}
