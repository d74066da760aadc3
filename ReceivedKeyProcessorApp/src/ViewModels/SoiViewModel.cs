using CommunityToolkit.Mvvm.ComponentModel;
using ReceivedKeyProcessorApp.Services.Soi;

namespace ReceivedKeyProcessorApp.ViewModels;

/// <summary>ViewModel row for the SOI Text editor grid.</summary>
public partial class SoiTextRow : ObservableObject
{
    [ObservableProperty] private string _text = string.Empty;
}

/// <summary>ViewModel row for the Signals editor grid.</summary>
public partial class SoiSignalRow : ObservableObject
{
    /// <summary>1-based signal index.</summary>
    public int Index { get; init; }

    /// <summary>True for smoke signals (indices 1..5); false for pyro.</summary>
    public bool IsSmoke => Index <= 5;

    /// <summary>Display label for the Smoke/Pyro column.</summary>
    public string Kind => IsSmoke ? "Smoke" : "Pyro";

    [ObservableProperty] private bool _assigned;

    /// <summary>1-based meaning index; 0 = no meaning assigned.</summary>
    [ObservableProperty] private int _currentMeaningIndex;

    /// <summary>English text from the fixed meanings table.</summary>
    public string MeaningText => RdsSoiImage.MeaningTexts[Index - 1];

    /// <summary>
    /// Keeps Assigned and CurrentMeaningIndex consistent: an unassigned signal never keeps a
    /// meaning, and a newly assigned one gets a default.
    /// </summary>
    partial void OnAssignedChanged(bool value)
    {
        // Clearing Assigned resets the meaning to 0, which raises CurrentMeaningIndex change
        // notifications for the grid.
        if (!value)
        {
            CurrentMeaningIndex = 0;
        }
        else if (CurrentMeaningIndex == 0)
        {
            // Defaults to the meaning with the same number as the signal, e.g. signal 7 gets
            // meaning 7. A meaning chosen before assigning is kept.
            CurrentMeaningIndex = Index;
        }
    }
}

/// <summary>ViewModel row for a PTP NET entry.</summary>
public partial class SoiNetRow : ObservableObject
{
    /// <summary>
    /// Held as text, not a number, so the grid can bind it directly; new rows start at "0".
    /// </summary>
    [ObservableProperty]
    private string _netId = "0";

    [ObservableProperty] private string _name = string.Empty;

    /// <summary>
    /// Should be one of NetClassOptions so the dropdown shows a matching entry.
    /// </summary>
    [ObservableProperty]
    private string _netClass = "No Callword";

    /// <summary>Allowed values for the NET Class dropdown.</summary>
    public static readonly string[] NetClassOptions = ["No Callword", "Fixed", "Random"];
}

/// <summary>ViewModel row for a Post Table group entry.</summary>
public partial class SoiGroupRow : ObservableObject
{
    [ObservableProperty] private string _name = string.Empty;
    [ObservableProperty] private string _netPointers = string.Empty;
}

/// <summary>ViewModel row for a TP value-set entry.</summary>
public partial class SoiTpNetRow : ObservableObject
{
    [ObservableProperty] private string _callword = string.Empty;
    [ObservableProperty] private string _callsign = string.Empty;
    [ObservableProperty] private string _cueFrequency = string.Empty;
    [ObservableProperty] private string _manualFrequency = string.Empty;

    /// <summary>NET name within the group. Not editable.</summary>
    public string NetName { get; init; } = string.Empty;

    /// <summary>NET class: Fixed, Random, or No Callword.</summary>
    public string NetClass { get; init; } = string.Empty;
}

/// <summary>ViewModel row for an assignment entry.</summary>
public partial class SoiAssignmentRow : ObservableObject
{
    /// <summary>
    /// Description and Kind are fixed when the row is built; only TpValue raises change
    /// notifications.
    /// </summary>
    public string Description { get; init; } = string.Empty;
    public string Kind { get; init; } = string.Empty;
    [ObservableProperty] private string _tpValue = string.Empty;
}
