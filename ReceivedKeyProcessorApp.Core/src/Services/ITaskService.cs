/*
 * Service contract that returns the task entries as a list of ITaskItem.
 */
using System.Collections.Generic;
using ReceivedKeyProcessorApp.Core.Models;

namespace ReceivedKeyProcessorApp.Core.Services
{
    public interface ITaskService
    {
        List<ITaskItem> GetTasks();
    }
}
