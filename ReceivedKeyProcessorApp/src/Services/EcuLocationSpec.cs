namespace ReceivedKeyProcessorApp.Services;

/// <summary>
/// Named ECU key locations per TB 1066. Pattern locations (e.g. "IFFx") represent
/// a family of equipment locations (IFF1, IFF2, ...) that accept the same key type
/// under a per-location restriction.
/// </summary>
public sealed record EcuLocationSpec(
    string         Location,
    int            Number,
    string         KeyType,
    string         Description,
    string         TagType,
    string         DefaultTemplateName,
    EcuRestriction Restriction)
{
    /// <summary>
    /// Values compared against TagType; ValidateAssignment tests for "IFF" directly, so renaming
    /// TagIff alone would not change that check.
    /// </summary>
    public const string TagMidsJtrs = "MIDS JTRS";
    public const string TagTr       = "TR";
    public const string TagNone     = "None";
    public const string TagIff      = "IFF";

    /// <summary>True for pattern locations such as "IFFx" that expand into numbered equipment locations.</summary>
    public bool IsPatternLocation => Location.EndsWith('x');
}
