/*
 * Contract for the shell window: it exposes its navigation Frame and shows or closes itself.
 */
using System.Windows.Controls;

namespace ReceivedKeyProcessorApp.Contracts.Views;

public interface IShellWindow
{
    Frame GetNavigationFrame();

    void ShowWindow();

    void CloseWindow();
}
