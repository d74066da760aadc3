/*
 * Contract for an activation step that reports whether it applies, then runs asynchronously.
 */
namespace ReceivedKeyProcessorApp.Contracts.Activation;

public interface IActivationHandler
{
    bool CanHandle();

    Task HandleAsync();
}
