using System.Collections.ObjectModel;

namespace ReceivedKeyProcessorApp.Contracts.Services;

/// <summary>
/// Channel-style log lines: from any thread, visible in the ribbon MainOutputLog tab.
/// </summary>
public interface IMainOutputLogService
{
    /// <summary>
    /// Bindable collection shown in the output tab; Add may be called from any thread.
    /// </summary>
    ObservableCollection<string> Lines { get; }

    void Add(string line);

    void Clear();
}
