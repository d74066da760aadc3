using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ReceivedKeyProcessorApp.Domain.Entities;
using ReceivedKeyProcessorApp.Services;

namespace ReceivedKeyProcessorApp.ViewModels;

/// <summary>
/// One ECU location row: template dropdown, Wii cell, the row's current key / KEK /
/// decrypt location, and the per-row actions.
/// </summary>
public partial class EcuLocationRowViewModel : ObservableObject
{
    public int AssignmentId { get; init; }
    public int LocationNumber { get; init; }
    public string Location { get; init; } = string.Empty;
    public string Description { get; init; } = string.Empty;
    public string KeyType { get; init; } = string.Empty;
    public string TagType { get; init; } = string.Empty;
    public string RestrictionHint { get; init; } = string.Empty;
    public ObservableCollection<MIDSJTRSTagTemplate> Templates { get; } = new();
    public IReadOnlyList<EcuKeyChoice> AllKeys { get; }

    [ObservableProperty]
    private MIDSJTRSTagTemplate? _selectedTemplate;

    partial void OnSelectedTemplateChanged(MIDSJTRSTagTemplate? value)
    {
        // A user choice is forwarded; templates applied by the program are not
        // (see SetTemplateSilently).
        if (value != null && !_suppressTemplateApply)
        {
            // The actions receive the template; the row does not store or apply it beyond the
            // binding.
            _actions.SetTemplate(this, value);
        }
    }

    // True while a template the user did not choose is applied, so it is not recorded as a choice.
    private bool _suppressTemplateApply;

    /// <summary>
    /// Applies a program-computed template without recording a choice.
    /// See <see cref="_suppressTemplateApply"/>.
    /// </summary>
    public void SetTemplateSilently(MIDSJTRSTagTemplate value)
    {
        // The flag must be set before the assignment, because the generated change handler runs
        // synchronously inside the setter. This is not wrapped in try/finally, so an exception
        // thrown by the setter would leave later user choices suppressed.
        _suppressTemplateApply = true;
        SelectedTemplate = value;
        _suppressTemplateApply = false;
    }

    [ObservableProperty]
    private string _keySummary = "-";

    /// <summary>
    /// Wii cell text: the row's override, or else the key's inherited setting.
    /// A user edit is reported as a row-local Wii override.
    /// </summary>
    [ObservableProperty]
    private string _rowWii = string.Empty;

    // _overrideWii non-empty = this row differs from the key's inherited Wii setting.
    private bool _suppressWii;
    private string _overrideWii = string.Empty;
    private string _inheritedWii = string.Empty;
    /// <summary>
    /// An override can never be empty, because the empty string is the marker for "follow the
    /// inherited value".
    /// </summary>
    public bool IsWiiOverridden => _overrideWii.Length > 0;

    /// <summary>
    /// Sets the key's inherited Wii value and this row's override (<paramref name="overrideWii"/>
    /// "" = none). A non-empty override is flagged via <see cref="IsWiiOverridden"/>; a row
    /// without one follows later <see cref="SetInheritedWii"/> calls.
    /// </summary>
    public void SetWiiState(string overrideWii, string inheritedWii)
    {
        // Suppression keeps this program-driven update from being reported back to the actions as
        // a user edit.
        _suppressWii = true;
        _overrideWii = overrideWii ?? string.Empty;
        _inheritedWii = inheritedWii ?? string.Empty;
        RowWii = _overrideWii.Length > 0 ? _overrideWii : _inheritedWii;
        _suppressWii = false;
        // Only the override and confirm paths can change the override state, so only they raise
        // this notification.
        OnPropertyChanged(nameof(IsWiiOverridden));
    }

    /// <summary>
    /// The key's inherited Wii value changed. Rows without an override track it
    /// immediately; an overriding row keeps its value.
    /// </summary>
    public void SetInheritedWii(string inheritedWii)
    {
        _inheritedWii = inheritedWii ?? string.Empty;
        // An overriding row ignores inherited changes, although the new inherited value is still
        // stored for when the override is cleared.
        if (_overrideWii.Length == 0)
        {
            _suppressWii = true;
            RowWii = _inheritedWii;
            _suppressWii = false;
        }
    }

    /// <summary>Commit the cell's value as this location's override, or sync it ("").</summary>
    public void ConfirmWii(string overrideWii)
    {
        _suppressWii = true;
        _overrideWii = overrideWii ?? string.Empty;
        // An empty override falls back to showing the inherited value, so the cell is never blank
        // while an inherited value exists.
        RowWii = _overrideWii.Length > 0 ? _overrideWii : _inheritedWii;
        _suppressWii = false;
        OnPropertyChanged(nameof(IsWiiOverridden));
    }

    /// <summary>Drop live edits — show the location's override, or the key's Wii setting.</summary>
    public void RevertWii()
    {
        _suppressWii = true;
        RowWii = _overrideWii.Length > 0 ? _overrideWii : _inheritedWii;
        _suppressWii = false;
    }

    // A value equal to the inherited one means "no override"; an unchanged override is just
    // redisplayed, anything else is reported to the actions.
    partial void OnRowWiiChanged(string value)
    {
        if (_suppressWii)
        {
            return;
        }

        // Typing the inherited value counts as removing the override. For example, with inherited
        // "A" and override "B", entering "A" reports the empty string.
        var newOverride = value == _inheritedWii ? string.Empty : value;
        if (newOverride == _overrideWii)
        {
            // Redisplays the stored value, which also normalises an edit that resolves to the
            // current state.
            RevertWii();
            return;
        }

        // The override is not stored here. It only takes effect once ConfirmWii is called, and
        // until then the cell shows the raw edit.
        _actions.SetWiiOverride(this, newOverride);
    }

    [ObservableProperty]
    private string _kekSummary = "-";

    [ObservableProperty]
    private bool _hasKey;

    [ObservableProperty]
    private bool _hasKek;

    /// <summary>
    /// Creates the row over the shared key list and the row actions.
    /// </summary>
    public EcuLocationRowViewModel(
        EcuKeyChoiceCollection keys,
        FillKeyToEcuActions actions,
        System.Action<EcuLocationRowViewModel, string> reportError)
    {
        AllKeys = keys.List;
        _actions = actions;
        _reportError = reportError;
    }

    private readonly FillKeyToEcuActions _actions;
    private readonly System.Action<EcuLocationRowViewModel, string> _reportError;

    /// <summary>
    /// Shows the given key state on this row without recording a choice. The key's
    /// KEK selection is shown along with it.
    /// </summary>
    public void SetKeySilently(EcuLocationKeyState? state)
    {
        var selection = state?.Selection;
        // An empty or missing selection also clears the KEK display, so a KEK is never shown
        // without a key.
        if (selection is null || selection.IsEmpty)
        {
            KeySummary = "-";
            HasKey = false;
            SetKekSilently(null);
        }
        else
        {
            KeySummary = selection.Summary;
            HasKey = true;
            // state cannot be null here, because a non-null selection implies a non-null state.
            SetKekSilently(state!.KekSelection);
        }
    }

    public bool CanHaveKek { get; init; }

    public bool CanHaveDecryptLoc { get; init; }
    public bool IsDecryptLocOverridden => _overrideDecryptLoc.HasValue;
    /// <summary>
    /// The override is kept as a number while the cell holds text. The computed fallback stays as
    /// display text only.
    /// </summary>
    public int? DecryptLocOverride => _overrideDecryptLoc;

    [ObservableProperty]
    private string _rowDecryptLoc = string.Empty;
    private string _computedDecryptLoc = string.Empty;

    /// <summary>
    /// Show this location's decrypt location: its user override, or the computed fallback
    /// (empty when neither exists). A non-empty override is flagged via <see cref="IsDecryptLocOverridden"/>.
    /// </summary>
    public void SetDecryptLocState(int? overrideLoc, string computedDisplay)
    {
        _suppressDecryptLoc = true;
        _overrideDecryptLoc = overrideLoc;
        _computedDecryptLoc = computedDisplay ?? string.Empty;
        // A stored override is shown in its int.ToString() form, so input such as " 07" is
        // displayed as "7" after it is confirmed.
        RowDecryptLoc = overrideLoc.HasValue ? overrideLoc.Value.ToString() : _computedDecryptLoc;
        _suppressDecryptLoc = false;
        OnPropertyChanged(nameof(IsDecryptLocOverridden));
    }

    /// <summary>The computed value changed — track it unless the row has an override.</summary>
    public void SetComputedDecryptLoc(string computedDisplay)
    {
        _computedDecryptLoc = computedDisplay ?? string.Empty;
        if (!_overrideDecryptLoc.HasValue)
        {
            _suppressDecryptLoc = true;
            RowDecryptLoc = _computedDecryptLoc;
            _suppressDecryptLoc = false;
        }
    }

    /// <summary>Commit the cell's value as the override, or resync to the default ("").</summary>
    public void ConfirmDecryptLoc(int? overrideLoc)
    {
        _suppressDecryptLoc = true;
        _overrideDecryptLoc = overrideLoc;
        RowDecryptLoc = overrideLoc.HasValue ? overrideLoc.Value.ToString() : _computedDecryptLoc;
        _suppressDecryptLoc = false;
        OnPropertyChanged(nameof(IsDecryptLocOverridden));
    }

    /// <summary>Drop live edits — show the override (or the default again).</summary>
    public void RevertDecryptLoc()
    {
        _suppressDecryptLoc = true;
        RowDecryptLoc = _overrideDecryptLoc.HasValue ? _overrideDecryptLoc.Value.ToString() : _computedDecryptLoc;
        _suppressDecryptLoc = false;
    }

    private bool _suppressDecryptLoc;
    private int? _overrideDecryptLoc;

    // The displayed default or an unparsable value means "no override"; an unchanged
    // override is just redisplayed, anything else is reported to the actions.
    partial void OnRowDecryptLocChanged(string value)
    {
        if (_suppressDecryptLoc)
        {
            return;
        }

        // Text equal to the computed default, or text that does not parse as an integer, is
        // treated as no override. Surrounding whitespace is trimmed before parsing.
        var newOverride = value == _computedDecryptLoc ? (int?)null : ParseDecryptLoc(value);
        if (newOverride == _overrideDecryptLoc)
        {
            RevertDecryptLoc();
            return;
        }

        // The raw cell text is passed on rather than the parsed number, so the actions decide how
        // to interpret it.
        _actions.SetDecryptLocOverride(this, value);
    }

    private static int? ParseDecryptLoc(string? value)
        => int.TryParse(value?.Trim(), out var number) ? number : null;

    /// <summary>
    /// Show the KEK selected for this key, or "-" when there is none.
    /// </summary>
    public void SetKekSilently(EcuKeySelection? kekSelection)
    {
        if (kekSelection is null || kekSelection.IsEmpty)
        {
            KekSummary = "-";
            HasKek = false;
        }
        else
        {
            KekSummary = kekSelection.Summary;
            HasKek = true;
        }
    }

    [RelayCommand]
    private void PickKek() => _actions.PickKek(this);

    [RelayCommand]
    private void ClearKek() => _actions.ClearKek(this);

    [RelayCommand]
    private void Review() => _actions.ReviewTag(this);

    [RelayCommand]
    private void PickKey() => _actions.PickKey(this);

    [RelayCommand]
    private async Task FillToEcuAsync()
    {
        // This guard is the only precondition checked here. The command stays enabled and reports
        // the error through the callback instead of being disabled.
        if (!HasKey)
        {
            _reportError(this, "No key assigned - click Select to assign a key first.");
            return;
        }

        await _actions.FillToEcuAsync(this);
    }

    [RelayCommand]
    private async Task IssueToSklAsync()
    {
        // Same guard as the fill command: issuing without a key is reported rather than forwarded.
        if (!HasKey)
        {
            _reportError(this, "No key assigned - click Select to assign a key first.");
            return;
        }

        await _actions.SendToSklAsync(this);
    }

    [RelayCommand]
    private void ClearAssignment() => _actions.ClearAssignment(this);
}
