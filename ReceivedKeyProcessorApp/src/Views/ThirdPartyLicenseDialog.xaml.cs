using System.Windows;

namespace ReceivedKeyProcessorApp.Views
{
    /// <summary>
    /// Shows the package, version, license and license text of one third-party component; the
    /// Close button is the cancel button, which closes the dialog.
    /// </summary>
    public partial class ThirdPartyLicenseDialog : Window
    {
        public ThirdPartyLicenseDialog(string package, string version, string license, string licenseText)
        {
            InitializeComponent();
            PackageText.Text = package;
            VersionText.Text = "Version " + version;
            LicenseNameText.Text = "License: " + license;
            LicenseTextBox.Text = licenseText;
        }
    }
}
