/*
 * Implementation of ITaskItem that binds a TasksEnum Id to a name and an alias.
 */
namespace ReceivedKeyProcessorApp.Core.Models;
using ReceivedKeyProcessorApp.Core.Contracts;

public class TaskItem : ITaskItem
{
    public string Name { get; set; }
    public TasksEnum Id { get; set; }
    public string Alias { get; set; }
}
