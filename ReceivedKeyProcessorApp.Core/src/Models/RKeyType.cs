/*
 * Mutable implementation of IRKeyType, which RKeyTypeService fills through object initializers.
 */
using System;

namespace ReceivedKeyProcessorApp.Core.Models
{
    public class RKeyType : IRKeyType
    {
        public string Type { get; set; }
        public int Id { get; set; }
    }
}
