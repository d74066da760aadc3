/*
 * Holds four text fields nested under a KeyFileEntry, each starting as an empty string rather than
 * null.
 */
namespace ReceivedKeyProcessorApp.Domain.Models
{
    public class MidsJtrsInfo
    {
        public string KeyFunction { get; set; } = string.Empty;
        public string Classification { get; set; } = string.Empty;
        public string CEAAffiliation { get; set; } = string.Empty;
        public string SegmentTextId { get; set; } = string.Empty;
    }
}
