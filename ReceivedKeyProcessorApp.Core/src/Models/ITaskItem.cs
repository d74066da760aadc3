/*
 * Contract for a task entry with Name and Alias, whose Id is a TasksEnum value rather than an int.
 */
using ReceivedKeyProcessorApp.Core.Services;

namespace ReceivedKeyProcessorApp.Core.Models
{
    public interface ITaskItem
    {
        string Name { get; set; }
        TasksEnum Id { get; set; }
        string Alias { get; set; }   
    }
}
