using ReceivedKeyProcessorApp.Core.Contracts;

namespace ReceivedKeyProcessorApp.Core.Models
{
    /// <summary>
    /// Holds a key-type entry for the ZALROZA pick list.
    /// </summary>
    public class ZALROZAKey : IL3HKey
    {
        public string Key { get; set; }
        public int Id { get; set; }
    }
}
