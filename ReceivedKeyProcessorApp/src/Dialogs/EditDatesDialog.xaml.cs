using System;
using System.Windows;
using System.Windows.Controls;

namespace ReceivedKeyProcessorApp.Dialogs;

/// <summary>Lets the user set DateEffective and/or ExpirationDate on the current key row.</summary>
public partial class EditDatesDialog : Window
{
    private const string DbDateFormat = "yyyyMMdd";

    private readonly string _originalEffective;
    private readonly string _originalExpiration;

    /// <summary>Null means "unchanged" — caller should not touch the column.</summary>
    public string? EffectiveDate { get; private set; }
    public string? ExpirationDate { get; private set; }

    public EditDatesDialog(string itemName, string effectiveDate, string expirationDate, string expirationLabel)
    {
        InitializeComponent();

        ItemNameText.Text    = itemName;
        Title                = $"Edit Dates - {itemName}";
        ExpirationLabel.Text = expirationLabel;

        // Null inputs become "", which opens a blank picker.
        _originalEffective   = effectiveDate ?? "";
        _originalExpiration  = expirationDate ?? "";

        EffectiveDatePicker.SelectedDate  = ParseDbDate(_originalEffective);
        ExpirationDatePicker.SelectedDate = ParseDbDate(_originalExpiration);
    }

    private static DateTime? ParseDbDate(string? value)
    {
        var s = value?.Trim() ?? "";
        // "IRREGULAR" is treated like an empty date, so the picker starts blank instead of failing
        // to parse.
        if (string.IsNullOrEmpty(s) || s.Equals("IRREGULAR", StringComparison.OrdinalIgnoreCase))
            return null;

        if (DateTime.TryParseExact(s, DbDateFormat, System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.DateTimeStyles.None, out var exact))
            return exact;

        // Fallback: tolerate yyyy-MM-dd or other parseable formats.
        if (DateTime.TryParse(s, out var any))
            return any;

        // Unparseable text leaves the picker blank rather than throwing.
        return null;
    }

    /// <summary>
    /// An empty picker yields "", not null. Null is reserved for "unchanged", so "" means the date
    /// was cleared.
    /// </summary>
    private static string ToDbDate(DateTime? date) =>
        date.HasValue ? date.Value.ToString(DbDateFormat, System.Globalization.CultureInfo.InvariantCulture) : "";

    private void Save_Click(object sender, RoutedEventArgs e)
    {
        var newEffectiveDb  = ToDbDate(EffectiveDatePicker.SelectedDate);
        var newExpirationDb = ToDbDate(ExpirationDatePicker.SelectedDate);

        // Only mark dirty if the picked date differs from the one the picker opened with, so a
        // stored "IRREGULAR" or dashed "2024-03-05" is kept as it is when the user touched nothing.
        EffectiveDate  = string.Equals(newEffectiveDb,  ToDbDate(ParseDbDate(_originalEffective)),  StringComparison.Ordinal) ? null : newEffectiveDb;
        ExpirationDate = string.Equals(newExpirationDb, ToDbDate(ParseDbDate(_originalExpiration)), StringComparison.Ordinal) ? null : newExpirationDb;

        // Setting DialogResult closes a modal dialog, and ShowDialog then returns true.
        DialogResult = true;
        Close();
    }

    private void Cancel_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
        Close();
    }
}
