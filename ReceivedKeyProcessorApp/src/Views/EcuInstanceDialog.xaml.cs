/*
 * Modal WPF dialog for creating an ECU instance, where the user filters equipment types by
 * category, picks one and names it. The type list is the caller's types intersected with the
 * chosen category's catalog types. It is rebuilt on each category change. The name box follows the
 * selected type until the user edits it, and two flags tell user edits apart from that automatic
 * fill. An optional validator returns an error message, or null or empty for a valid name, and is
 * checked live and again on Create.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using ReceivedKeyProcessorApp.Helpers;
using ReceivedKeyProcessorApp.Services;

namespace ReceivedKeyProcessorApp.Views;

public partial class EcuInstanceDialog : Window
{
    public string InstanceName => NameBox.Text.Trim();
    public string EquipmentType => TypeBox.SelectedItem as string ?? string.Empty;

    private readonly Func<string, string?>? _nameValidator;
    private readonly List<string> _allEquipmentTypes;
    /// <summary>
    /// Once true, later type selections stop overwriting the name.
    /// </summary>
    private bool _nameEditedByUser;
    private bool _suppressNameEditedFlag;

    public EcuInstanceDialog(IEnumerable<string> equipmentTypes, string defaultType,
        Func<string, string?>? nameValidator = null)
    {
        _nameValidator = nameValidator;
        _allEquipmentTypes = equipmentTypes.ToList();
        InitializeComponent();
        DialogTheming.Apply(this);

        NameBox.TextChanged += (_, _) =>
        {
            if (!_suppressNameEditedFlag)
                _nameEditedByUser = true;
        };

        foreach (var category in EcuCatalog.EquipmentCategories)
        {
            CategoryBox.Items.Add(category);
        }
        CategoryBox.SelectedItem = EcuCatalog.EquipmentCategories[0];
        TypeBox.SelectedItem = defaultType;
        NameBox.Focus();
    }

    private void CategoryBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
        // Selection events can arrive while InitializeComponent is still building the window,
        // before TypeBox exists, so the handler returns early then.
        if (TypeBox == null || _allEquipmentTypes == null)
            return;

        var types = EcuCatalog.EquipmentTypesOfCategory(CategoryBox.SelectedItem as string ?? "All")
            .Intersect(_allEquipmentTypes).ToList();
        var previous = TypeBox.SelectedItem as string;
        // The selection is cleared before the list is rebuilt and restored afterwards. The
        // previous type is kept if the new category still contains it; otherwise the first listed
        // type is chosen, or nothing when the list is empty.
        TypeBox.SelectedItem = null;
        TypeBox.Items.Clear();
        foreach (var item in types)
        {
            TypeBox.Items.Add(item);
        }
        TypeBox.SelectedItem = previous != null && types.Contains(previous) ? previous : types.FirstOrDefault();
    }

    private void TypeBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
        if (NameBox == null)
            return;

        if (!_nameEditedByUser)
        {
            var selectedType = TypeBox.SelectedItem as string;
            if (selectedType != null)
            {
                // Raised so this programmatic write is not counted as a user edit; finally resets
                // it even if the assignment throws.
                _suppressNameEditedFlag = true;
                try
                {
                    NameBox.Text = selectedType;
                }
                finally
                {
                    _suppressNameEditedFlag = false;
                }
            }
        }
    }

    private void Create_Click(object sender, RoutedEventArgs e)
    {
        if (string.IsNullOrWhiteSpace(NameBox.Text))
        {
            ShowError("Enter a name for the new ECU instance.");
            return;
        }
        if (TypeBox.SelectedItem == null)
        {
            ShowError("Select an ECU type.");
            return;
        }
        // The validator sees the trimmed name; without a validator any non-blank name passes.
        var nameError = _nameValidator?.Invoke(InstanceName);
        if (!string.IsNullOrEmpty(nameError))
        {
            ShowError(nameError);
            return;
        }
        DialogResult = true;
    }

    private void NameBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
    {
        if (ErrorText == null)
            return;

        // An empty box hides the error rather than flagging it while the user types; Create
        // catches the empty case.
        if (NameBox.Text.Length > 0)
        {
            var nameError = _nameValidator?.Invoke(InstanceName);
            if (!string.IsNullOrEmpty(nameError))
            {
                ShowError(nameError);
                return;
            }
        }
        HideError();
    }

    private void ShowError(string message)
    {
        ErrorText.Text = message;
        ErrorText.Visibility = Visibility.Visible;
    }

    private void HideError()
    {
        if (ErrorText != null)
            ErrorText.Visibility = Visibility.Collapsed;
    }
    private void Cancel_Click(object sender, RoutedEventArgs e) => DialogResult = false;
}
