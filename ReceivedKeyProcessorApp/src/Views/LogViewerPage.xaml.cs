using System.Windows.Controls;
using ReceivedKeyProcessorApp.ViewModels;

namespace ReceivedKeyProcessorApp.Views;

public partial class LogViewerPage : Page
{
    public LogViewerPage(LogViewerViewModel viewModel)
    {
        InitializeComponent();
        // The page has no code-behind logic; its XAML bindings resolve against this view model.
        DataContext = viewModel;
    }
}
