/*
 * Implementation of ITagType whose only state is a settable name.
 */
using ReceivedKeyProcessorApp.Core.Contracts;

namespace ReceivedKeyProcessorApp.Core.Models;

    public class TagType : ITagType
    {
        public string Name { get; set; }
    }
