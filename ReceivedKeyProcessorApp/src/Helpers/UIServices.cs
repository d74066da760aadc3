using System.Windows.Input;
using System.Windows.Threading;

namespace ReceivedKeyProcessorApp.Helpers;

public static class UIServices
{
    /// <summary>Shows the wait cursor until the dispatcher is idle again.</summary>
    public static void SetBusyState()
    {
        Mouse.OverrideCursor = Cursors.Wait;
        Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, () => Mouse.OverrideCursor = null);
    }
}
