/*
 * Window that lists third-party components from a ThirdPartyViewModel it creates as its own data
 * context. Double-clicking the grid opens a modal license dialog for the selected component.
 */
using MahApps.Metro.Controls;
using System.Windows.Input;

namespace ReceivedKeyProcessorApp.Views
{
    public partial class ThirdPartyComponentsWindow : MetroWindow
    {
        public ThirdPartyComponentsWindow()
        {
            InitializeComponent();
            DataContext = new ThirdPartyViewModel();
        }

        private void DataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double-click does nothing when no component is selected or when the data context
            // is not a ThirdPartyViewModel.
            if (DataContext is ThirdPartyViewModel viewModel && viewModel.SelectedComponent != null)
            {
                var component = viewModel.SelectedComponent;
                var licenseDialog = new ThirdPartyLicenseDialog(
                    component.Package,
                    component.Version,
                    component.License,
                    component.LicenseText);
                // Setting Owner ties the dialog to this window, and ShowDialog blocks until the
                // dialog closes.
                licenseDialog.Owner = this;
                licenseDialog.ShowDialog();
            }
        }
    }
}
