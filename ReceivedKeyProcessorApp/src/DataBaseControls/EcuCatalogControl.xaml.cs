/*
 * Shows a catalog of ECU locations and lets the user open the tag template linked to a row. The
 * view model is taken from the control's XAML resources and loaded once the control is shown. The
 * click handler fetches the template by id and opens one of two modal editors, chosen by the
 * template's kind.
 */
using ReceivedKeyProcessorApp.Services;
using ReceivedKeyProcessorApp.ViewModels;
using ReceivedKeyProcessorApp.Views;
using System;
using System.Windows;
using System.Windows.Controls;

namespace ReceivedKeyProcessorApp.DataBaseControls
{
    public partial class EcuCatalogControl : UserControl
    {
        private readonly EcuCatalogViewModel _viewModel;

        public EcuCatalogControl()
        {
            InitializeComponent();
            // The bindings and this field share the one instance declared in XAML. The cast throws
            // if that resource is missing or is another type.
            _viewModel = (EcuCatalogViewModel)Resources["CatalogViewModel"];
            Loaded += (_, _) => _viewModel.Load();
        }

        private async void ViewTemplate_Click(object sender, RoutedEventArgs e)
        {
            // The clicked element's DataContext is the row. Rows without a template id do nothing.
            if ((sender as FrameworkElement)?.DataContext is not EcuCatalogViewModel.EcuCatalogLocationRow row
                || row.TemplateId == null)
                return;

            var app = (App)System.Windows.Application.Current;
            var editorViewModel = app.GetService<MIDSJTRSTagTemplateEditorViewModel>();
            var templateService = app.GetService<MIDSJTRSTagTemplateService>();
            // If either service is not registered, the click is silently ignored.
            if (editorViewModel == null || templateService == null)
                return;

            try
            {
                var template = await templateService.GetTemplateByIdAsync(row.TemplateId.Value);
                if (template == null)
                {
                    MessageBox.Show($"Template '{row.TemplateName}' was not found.",
                        "Template Not Found", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // Only the exact kind "TR" goes to the TR editor. Any other kind, including null,
                // opens the general editor.
                if (template.TemplateKind == "TR")
                {
                    var trEditorViewModel = app.GetService<TrTagTemplateEditorViewModel>();
                    if (trEditorViewModel == null)
                        return;
                    trEditorViewModel.InitializeExistingTemplate(template);
                    var trDialog = new TrTagTemplateEditorDialog(trEditorViewModel)
                    {
                        Owner = Window.GetWindow(this),
                    };
                    trDialog.ShowDialog();
                }
                else
                {
                    editorViewModel.InitializeExistingTemplate(template);
                    var dialog = new MIDSJTRSTagTemplateEditorDialog(editorViewModel)
                    {
                        Owner = Window.GetWindow(this),
                    };
                    dialog.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                // The handler is async void, so failures from the fetch or the dialogs are
                // reported here rather than rethrown.
                MessageBox.Show($"Error opening template: {ex.Message}",
                    "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
