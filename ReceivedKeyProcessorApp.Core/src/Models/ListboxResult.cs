/*
 * Carries a single result entry as one Output string.
 */
using ReceivedKeyProcessorApp.Core.Contracts;

namespace ReceivedKeyProcessorApp.Core.Models
{
    public class ListboxResult : IListboxResult
    {
        public string Output { get; set; }
    }
}
