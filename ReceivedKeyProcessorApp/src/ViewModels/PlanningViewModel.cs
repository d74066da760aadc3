/*
 * Defines bindable row objects for the planning tables: nets, frequency resources, EP share
 * groups, MWOD entries, hopsets and TSKs. Each field marked ObservableProperty becomes a generated
 * public property that raises a change notification when set, so edits reach any bound view.
 * Members declared with init are fixed once the row is built and raise no notification. Most
 * values are held as text, just as entered.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Linq;
using System.Collections.ObjectModel;

namespace ReceivedKeyProcessorApp.ViewModels;

public partial class SincgarsNetRow : ObservableObject
{
    /// <summary>
    /// Identifiers are kept as strings, with defaults of "0" here and "1" for the EP id, so a new
    /// row already shows a value.
    /// </summary>
    [ObservableProperty] private string netId = "0";
    [ObservableProperty] private string netName = string.Empty;
    [ObservableProperty] private string window = string.Empty;
    [ObservableProperty] private string lockouts = string.Empty;
    [ObservableProperty] private string tskHex = string.Empty;
    [ObservableProperty] private string tskName = string.Empty;
    [ObservableProperty] private string epId = "1";
    [ObservableProperty] private string tekDesignator = string.Empty;
    [ObservableProperty] private string kekDesignator = string.Empty;
}

public partial class FrequencyResourceRow : ObservableObject
{
    [ObservableProperty] private string name = string.Empty;
    [ObservableProperty] private string frequencyText = string.Empty;
    [ObservableProperty] private int channelCount;
}

public partial class EpShareGroupRow : ObservableObject
{
    [ObservableProperty] private string epId = "1";
    [ObservableProperty] private string name = string.Empty;
    [ObservableProperty] private string hopsetName = string.Empty;
    [ObservableProperty] private string tskName = string.Empty;
    /// <summary>
    /// A new group starts with the net type ICOM until it is changed.
    /// </summary>
    [ObservableProperty] private string netType = "ICOM";
}

public partial class MwodEntryRow : ObservableObject
{
    [ObservableProperty] private string name = string.Empty;
    [ObservableProperty] private string dayOfMonth = "";
    [ObservableProperty] private string sourceText = string.Empty;

    /// <summary>
    /// The collection starts with six empty strings, so every segment position exists and can be
    /// assigned by index. Its get-only reference keeps bindings on one instance while its items
    /// change.
    /// </summary>
    public ObservableCollection<string> Segments { get; } = new(Enumerable.Repeat("", 6).ToList());
    public int RowIndex { get; init; }
}

public partial class HopsetRow : ObservableObject
{
    [ObservableProperty] private string targetDefinitionText = string.Empty;

    /// <summary>
    /// These hopset values are set once at creation and raise no notification. In this class, only
    /// the target definition text can change afterwards.
    /// </summary>
    public string Name { get; init; } = string.Empty;
    public int NetId { get; init; }
    public int LockoutWordCount { get; init; }
    public bool L7Used { get; init; }
    public bool L8Used { get; init; }
    public int Generation { get; init; }
}

public partial class TskRow : ObservableObject
{
    [ObservableProperty] private string variableHex = string.Empty;
    [ObservableProperty] private string normalParity = string.Empty;
    [ObservableProperty] private string inverseParity = string.Empty;
    [ObservableProperty] private bool inDatabase;

    /// <summary>
    /// The name is fixed at creation. Unlike the hex, parity and database fields, it does not
    /// notify on change.
    /// </summary>
    public string Name { get; init; } = string.Empty;
}
