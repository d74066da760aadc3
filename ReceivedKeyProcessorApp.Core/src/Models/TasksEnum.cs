/*
 * Task kinds used as ITaskItem Ids. Their implicit values run from ReceiveKey = 0 to TEST_WAKEUP =
 * 5.
 */
namespace ReceivedKeyProcessorApp.Core.Models;

public enum TasksEnum
{
    ReceiveKey,
    GetVersion,
    ReadFdusFromFile,
    ReceiveKeyFromEKM,
    TEST_RECEIVE,
    TEST_WAKEUP
}
