/*
 * Code-behind for a control that lists TR tag templates. It takes its view model from the App's
 * service lookup and loads that view model's data when the control loads. The create and edit
 * handlers each get an editor view model and prepare it with either a new template or a stored
 * one. They then show a modal editor dialog owned by the containing window and reload the list
 * only when the dialog returns true. The edit path reports, in message boxes, a missing selection,
 * unavailable services, an unknown template ID or any exception.
 */
using System.Windows;
using System.Windows.Controls;
using ReceivedKeyProcessorApp.Services;
using ReceivedKeyProcessorApp.ViewModels;

namespace ReceivedKeyProcessorApp.Views;

/// <summary>
/// Interaction logic for TrTagTemplatesControl.xaml
/// </summary>
public partial class TrTagTemplatesControl : UserControl
{
	private TrTagTemplateViewModel _viewModel;

	public TrTagTemplatesControl()
	{
		var app              = (App)System.Windows.Application.Current;
		_viewModel          = app.GetService<TrTagTemplateViewModel>();
		// The DataContext is assigned before InitializeComponent, so bindings in the XAML find the
		// view model as soon as they are created.
		DataContext         = _viewModel;
		InitializeComponent();
		// WPF can raise Loaded again each time the control re-enters the visual tree, so
		// InitializeAsync may run more than once.
		Loaded += OnLoaded;
	}

	private async void OnLoaded(object sender,
								RoutedEventArgs e)
	{
		if (_viewModel is not null)
		{
			await _viewModel.InitializeAsync();
		}
	}

	private void OnCreateTemplateClick(object sender,
										RoutedEventArgs e)
	{
		var app           = (App)System.Windows.Application.Current;
		var editorViewModel = app.GetService<TrTagTemplateEditorViewModel>();

		if (editorViewModel is not null)
		{
			editorViewModel.InitializeNewTemplate();

			var dialog = new TrTagTemplateEditorDialog(editorViewModel);
			dialog.Owner = Window.GetWindow(this);

			if (dialog.ShowDialog() == true)
			{
				if (_viewModel is not null)
				{
					// The reload is not awaited, so the handler returns before the list refreshes.
					_ = _viewModel.LoadTemplatesAsync();
				}
			}
		}
	}

	private async void OnEditTemplateClick(object sender,
											RoutedEventArgs e)
	{
		if (_viewModel?.SelectedTemplate is null)
		{
			MessageBox.Show("Please select a TR tag template to edit.",
							"No Template Selected",
							MessageBoxButton.OK,
							MessageBoxImage.Information);
			return;
		}

		try
		{
			var app              = (App)System.Windows.Application.Current;
			var templateService = app.GetService<TrTagTemplateService>();
			var editorViewModel = app.GetService<TrTagTemplateEditorViewModel>();

			if (templateService is null || editorViewModel is null)
			{
				MessageBox.Show("Required services are not available.",
								"Service Error",
								MessageBoxButton.OK,
								MessageBoxImage.Error);
				return;
			}

			// Fetches the stored template by ID instead of passing the list item, so the editor
			// works on the service's current record.
			var template = await templateService.GetTemplateByIdAsync(_viewModel.SelectedTemplate.TemplateId);

			if (template is null)
			{
				MessageBox.Show($"TR tag template with ID {_viewModel.SelectedTemplate.TemplateId} not found.",
								"Template Not Found",
								MessageBoxButton.OK,
								MessageBoxImage.Error);
				return;
			}

			editorViewModel.InitializeExistingTemplate(template);

			var dialog = new TrTagTemplateEditorDialog(editorViewModel);
			dialog.Owner = Window.GetWindow(this);

			if (dialog.ShowDialog() == true)
			{
				if (_viewModel is not null)
				{
					_ = _viewModel.LoadTemplatesAsync();
				}
			}
		}
		catch (Exception ex)
		{
			MessageBox.Show($"Error opening the TR tag template editor: {ex.Message}",
							"Error",
							MessageBoxButton.OK,
							MessageBoxImage.Error);
		}
	}
}
