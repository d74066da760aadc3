using System.Windows;
using ReceivedKeyProcessorApp.ViewModels;

namespace ReceivedKeyProcessorApp.Views;

/// <summary>
/// MIDS JTRS tag template editor; a successful save (RequestClose) closes it with DialogResult true.
/// </summary>
public partial class MIDSJTRSTagTemplateEditorDialog : Window
{
    public MIDSJTRSTagTemplateEditorDialog(MIDSJTRSTagTemplateEditorViewModel viewModel)
    {
        InitializeComponent();
        Helpers.DialogTheming.Apply(this);
        DataContext = viewModel;

        EventHandler close = (_, _) => DialogResult = true;
        viewModel.RequestClose += close;
        Closing += (_, _) => viewModel.RequestClose -= close;
    }
}
