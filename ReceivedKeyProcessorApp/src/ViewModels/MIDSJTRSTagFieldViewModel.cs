/*
 * Holds one tag field for data binding: its name, text value, hex form, edit flags, optional enum
 * choices and a length limit. BeginEdit takes a snapshot of the value and opens an edit session.
 * While the session is open, every change to FieldValue is uppercased, length-checked and reported
 * through ValueChanged. EndEdit closes the session and can put the snapshot back.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using ReceivedKeyProcessorApp.Models;
using System;
using System.Collections.ObjectModel;

namespace ReceivedKeyProcessorApp.ViewModels;

public partial class MIDSJTRSTagFieldViewModel : ObservableObject
{
    [ObservableProperty]
    private string _fieldName;

    [ObservableProperty]
    private string _fieldValue;

    [ObservableProperty]
    private string _hexValue = string.Empty;

    [ObservableProperty]
    private bool _isEditable;

    [ObservableProperty]
    private bool _isInEditState;

    [ObservableProperty]
    private bool _isCRCCheckbox;

    [ObservableProperty]
    private ObservableCollection<EnumOption> _enumOptions = new();

    [ObservableProperty]
    private int _maxLength = 16;

    [ObservableProperty]
    private string _validationMessage = string.Empty;

    public event Action<MIDSJTRSTagFieldViewModel>? ValueChanged;

    /// <summary>
    /// Snapshot written by BeginEdit and copied back by EndEdit(true); it is empty until the first
    /// BeginEdit.
    /// </summary>
    protected string _originalFieldValue = string.Empty;
    
    public string FieldNameWithColon
    {
        get { return FieldName + ":"; }
    }

    // Check if this field has enum options (determines ComboBox vs TextBox)
    public bool HasEnumOptions => EnumOptions.Count > 0;

    public MIDSJTRSTagFieldViewModel(string fieldName, string fieldValue, bool isEditable = true, bool isCRC = false, string hexValue = "", int maxLength = 16)
    {
        FieldName = fieldName;
        // IsInEditState is still false here, so the starting value is not uppercased and
        // ValueChanged is not raised.
        FieldValue = fieldValue;
        HexValue = hexValue;
        IsEditable = isEditable;
        IsCRCCheckbox = isCRC;
        IsInEditState = false;
        MaxLength = maxLength;
    }

    public MIDSJTRSTagFieldViewModel(string fieldName, string fieldValue, ObservableCollection<EnumOption> enumOptions, bool isEditable = true, string hexValue = "", int maxLength = 16)
    {
        FieldName = fieldName;
        EnumOptions = enumOptions;
        FieldValue = fieldValue;
        HexValue = hexValue;
        IsEditable = isEditable;
        IsCRCCheckbox = false;
        IsInEditState = false;
        MaxLength = maxLength;
    }

    public virtual void BeginEdit()
    {
        _originalFieldValue = FieldValue;
        IsInEditState = true;
    }

    public void ClearValueChangedHandler(Action<MIDSJTRSTagFieldViewModel>? handler)
    {
        if (handler != null)
        {
            ValueChanged -= handler;
        }
    }

    public virtual void EndEdit(bool restoreOriginal = false)
    {
        if (restoreOriginal)
        {
            // The value is restored before the edit flag is cleared. A restored value that differs
            // from the current one therefore passes through OnFieldValueChanged as an edit and
            // raises ValueChanged.
            FieldValue = _originalFieldValue;
        }
        IsInEditState = false;
    }

    partial void OnFieldValueChanged(string value)
    {
        // Enforce uppercase (only for TextBox fields, but also works for ComboBox)
        if (IsInEditState && !string.IsNullOrEmpty(value) && value != value.ToUpper())
        {
            // Reassigning re-enters this handler with the uppercased text, and that inner call
            // does the validation and notification. For example, typing "ab" ends as "AB" with
            // ValueChanged raised only once.
            FieldValue = value.ToUpper();
            return; // Prevent recursive validation
        }

        // Validate length only for TextBox fields (not ComboBox)
        if (IsInEditState && !HasEnumOptions && !string.IsNullOrEmpty(value) && value.Length > MaxLength)
        {
            // With the default MaxLength of 16, a 17-character value sets this message, but the
            // longer value is still kept.
            ValidationMessage = $"{MaxLength} characters is the maximum length allowed for {FieldName}";
        }
        else
        {
            ValidationMessage = string.Empty;
        }

        if (IsInEditState)
        {
            ValueChanged?.Invoke(this);
        }
    }
}
