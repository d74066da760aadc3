/*
 * Contract for a single result line, exposed as a settable string Output.
 */
namespace ReceivedKeyProcessorApp.Core.Models
{
   public interface IListboxResult
    {
        string Output { get; set; }
    }
}
