/*
 * A single Output string returned through the IListboxResult contract.
 */
using ReceivedKeyProcessorApp.Domain.Contracts;

namespace ReceivedKeyProcessorApp.Domain.Models
{
    public class ListboxResult : IListboxResult
    {
        public string Output { get; set; }
    }
}
