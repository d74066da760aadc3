using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ReceivedKeyProcessorApp.Services;

namespace ReceivedKeyProcessorApp.Controls;

/// <summary>
/// Filter box of the key browser: parses the T3-K-047 filter language with FilterEngine, offers
/// FilterAutoCompleteService suggestions while typing and raises FilterApplied.
/// </summary>
public partial class DatabaseFilterControl : UserControl
{
    private readonly FilterEngine _filterEngine = new();
    private readonly FilterAutoCompleteService _autoComplete = new();

    /// <summary>Raised on Apply (or Enter) with a filter free of errors, and on Clear with an empty one.</summary>
    public event EventHandler<FilterAppliedEventArgs>? FilterApplied;

    public DatabaseFilterControl()
    {
        InitializeComponent();
    }

    private void Apply_Click(object sender, RoutedEventArgs e) => ApplyFilter();

    private void Clear_Click(object sender, RoutedEventArgs e)
    {
        FilterTextBox.Text = string.Empty;
        ApplyFilter();
    }

    private void ApplyFilter()
    {
        SuggestionsList.Visibility = Visibility.Collapsed;
        var text = FilterTextBox.Text;
        var result = _filterEngine.ParseFilter(text);

        // A filter with errors is reported and not applied, so the shown rows stay as they are.
        if (result.HasErrors)
        {
            MessageText.Text = string.Join(Environment.NewLine, result.Errors.Select(err => $"{err.Token}: {err.Message}"));
            return;
        }

        MessageText.Text = string.Join(Environment.NewLine, result.Warnings.Select(w => $"{w.Token}: {w.Message}"));
        FilterApplied?.Invoke(this, new FilterAppliedEventArgs(result, text));
    }

    private void FilterTextBox_TextChanged(object sender, TextChangedEventArgs e)
    {
        var suggestions = _autoComplete.GetSuggestions(FilterTextBox.Text);
        SuggestionsList.ItemsSource = suggestions;
        SuggestionsList.Visibility = suggestions.Count > 0 && FilterTextBox.IsKeyboardFocused ? Visibility.Visible : Visibility.Collapsed;
    }

    private void FilterTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Enter)
        {
            ApplyFilter();
            e.Handled = true;
        }
        else if (e.Key == Key.Down && SuggestionsList.Visibility == Visibility.Visible)
        {
            SuggestionsList.SelectedIndex = 0;
            (SuggestionsList.ItemContainerGenerator.ContainerFromIndex(0) as ListBoxItem)?.Focus();
            e.Handled = true;
        }
        else if (e.Key == Key.Escape)
        {
            SuggestionsList.Visibility = Visibility.Collapsed;
        }
    }

    private void SuggestionsList_MouseDoubleClick(object sender, MouseButtonEventArgs e) => TakeSuggestion();

    private void SuggestionsList_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Enter)
        {
            TakeSuggestion();
            e.Handled = true;
        }
    }

    private void TakeSuggestion()
    {
        if (SuggestionsList.SelectedItem is not AutoCompleteSuggestion suggestion)
            return;

        FilterTextBox.Text = _autoComplete.ApplySuggestion(FilterTextBox.Text, suggestion);
        FilterTextBox.CaretIndex = FilterTextBox.Text.Length;
        FilterTextBox.Focus();
    }
}

/// <summary>The parsed filter and the text it was parsed from.</summary>
public class FilterAppliedEventArgs : EventArgs
{
    public FilterAppliedEventArgs(FilterResult filterResult, string filterText)
    {
        FilterResult = filterResult;
        FilterText = filterText;
    }

    public FilterResult FilterResult { get; }
    public string FilterText { get; }
}
