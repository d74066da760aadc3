namespace ReceivedKeyProcessorApp.Application.Contracts.Services;

/// <summary>
/// Registered by App; no page calls a member of it.
/// </summary>
public interface IListboxResultService
{
}
