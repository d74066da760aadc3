/*
 * Contract for a tag type entry that holds only a Name string.
 */
namespace ReceivedKeyProcessorApp.Core.Models
{
   public interface ITagType
    {
        string Name { get; set; }
    }
}
