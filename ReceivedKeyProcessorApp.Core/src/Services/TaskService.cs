/*
 * Builds a new list of the three available tasks, each with a display Name, a TasksEnum Id and a
 * lowercase Alias that joins the name's words, for example receivekey.
 */
using ReceivedKeyProcessorApp.Core.Contracts;
using ReceivedKeyProcessorApp.Core.Contracts.Services;
using ReceivedKeyProcessorApp.Core.Models;
using System.Collections.Generic;

namespace ReceivedKeyProcessorApp.Core.Services
{
    public class TaskService : ITaskService
    {
        public List<ITaskItem> GetTasks()
        {
            List<ITaskItem> tasks = new();
            // The Receive Key entry takes the TasksEnum value TEST_RECEIVE, not a value named
            // after the task itself.
            TaskItem temp = new() { Name = "Receive Key", Id = TasksEnum.TEST_RECEIVE, Alias = "receivekey"};
            tasks.Add(temp);
            temp = new() { Name = "Read FDUs From File", Id = TasksEnum.ReadFdusFromFile, Alias = "readfdusfromfile"};
            tasks.Add(temp);
            temp = new() { Name = "Get Version", Id = TasksEnum.GetVersion, Alias = "getversion"};
            tasks.Add(temp);

            return tasks;
        }
    }
}
