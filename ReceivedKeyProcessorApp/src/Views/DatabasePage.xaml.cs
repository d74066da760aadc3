using System.Windows;
using System.Windows.Controls;
using ReceivedKeyProcessorApp.ViewModels;

namespace ReceivedKeyProcessorApp.Views;

/// <summary>
/// The database page: the database file's path and upkeep commands, and the key browser.
/// </summary>
public partial class DatabasePage : Page
{
    private readonly DatabaseViewModel _viewModel;
    private bool _shownBefore;

    public DatabasePage(DatabaseViewModel viewModel)
    {
        InitializeComponent();
        _viewModel = viewModel;
        DataContext = viewModel;
    }

    private void Page_Loaded(object sender, RoutedEventArgs e)
    {
        _viewModel.DatabaseDataReloadRequested += ReloadKeyBrowser;

        // The key browser loads itself the first time it is shown; each later showing of the page
        // reloads it, so keys stored meanwhile on other pages appear.
        if (_shownBefore)
            KeyBrowser.OnPageNavigation();
        _shownBefore = true;
    }

    private void Page_Unloaded(object sender, RoutedEventArgs e)
    {
        _viewModel.DatabaseDataReloadRequested -= ReloadKeyBrowser;
    }

    private void ReloadKeyBrowser() => KeyBrowser.OnPageNavigation();
}
