/*
 * Supplies the task entries as a list of ITaskItem items.
 */
using ReceivedKeyProcessorApp.Core.Contracts;

namespace ReceivedKeyProcessorApp.Core.Contracts.Services;

public interface ITaskService
{
    List<ITaskItem> GetTasks();
}
