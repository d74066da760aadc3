/*
 * Contract for a task entry whose Id is a TasksEnum value, plus a name and an alias.
 */
using ReceivedKeyProcessorApp.Core.Models;

namespace ReceivedKeyProcessorApp.Core.Contracts;

public interface ITaskItem
{
    string Name { get; set; }

    TasksEnum Id { get; set; }

    string Alias { get; set; }
}
