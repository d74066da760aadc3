/*
 * ListboxResultService declares no members and holds no state or behavior.
 */
namespace ReceivedKeyProcessorApp.Core.Services
{
    public class ListboxResultService
    {
    }
}
