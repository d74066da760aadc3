/*
 * Contract with one method that restores data and one that persists it.
 */
namespace ReceivedKeyProcessorApp.Contracts.Services;

public interface IPersistAndRestoreService
{
    void RestoreData();

    void PersistData();
}
