/*
 * Page bound to the given view model. It keeps the output list scrolled to its newest entry and
 * tells the view model when the page has loaded and when it is left.
 */
using System.Windows;
using System.Windows.Controls;
using ReceivedKeyProcessorApp.ViewModels;

namespace ReceivedKeyProcessorApp.Views;

public partial class UPhilRoundTripPage : Page
{
	public UPhilRoundTripPage(UPhilRoundTripViewModel viewModel)
	{
		InitializeComponent();
		DataContext = viewModel;
		viewModel.ListboxResults.CollectionChanged += (_, _) =>
		{
			// Background priority defers the scroll until the list has generated the new item.
			Dispatcher.BeginInvoke(() =>
			{
				if (OutputList.Items.Count > 0)
					OutputList.ScrollIntoView(OutputList.Items[^1]);
			}, System.Windows.Threading.DispatcherPriority.Background);
		};
	}

	private void Page_Loaded(object sender, RoutedEventArgs e) =>
		Dispatcher.BeginInvoke(() =>
		{
			// Checks IsLoaded again because the page may unload before the queued call runs.
			if (IsLoaded && DataContext is UPhilRoundTripViewModel vm)
				vm.AfterViewLoaded();
		}, System.Windows.Threading.DispatcherPriority.Loaded);

	private void Page_Unloaded(object sender, RoutedEventArgs e) =>
		(DataContext as UPhilRoundTripViewModel)?.OnPageLeft();
}
