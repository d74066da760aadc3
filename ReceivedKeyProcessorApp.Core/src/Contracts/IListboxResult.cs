/*
 * Contract for one list line that exposes its text through a settable Output.
 */
namespace ReceivedKeyProcessorApp.Core.Contracts;

public interface IListboxResult
{
    string Output { get; set; }
}
