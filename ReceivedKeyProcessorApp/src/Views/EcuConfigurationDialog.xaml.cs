/*
 * Modal WPF dialog that collects a name for a new configuration, showing the given instance name
 * and equipment type in its title.
 */
using System.Windows;
using ReceivedKeyProcessorApp.Helpers;

namespace ReceivedKeyProcessorApp.Views;

public partial class EcuConfigurationDialog : Window
{
    public string ConfigurationName => NameBox.Text.Trim();

    public EcuConfigurationDialog(string instanceName, string equipmentType)
    {
        InitializeComponent();
        DialogTheming.Apply(this);
        Title = $"New Configuration for '{instanceName}' ({equipmentType})";
        NameBox.Focus();
    }

    private void Create_Click(object sender, RoutedEventArgs e)
    {
        // Whitespace-only text is rejected here, so a true result never comes with an empty
        // ConfigurationName.
        if (string.IsNullOrWhiteSpace(NameBox.Text))
        {
            MessageBox.Show("Enter a name for the configuration.", "Missing Name",
                MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }
        // Setting DialogResult closes the modal window; callers then read the trimmed
        // ConfigurationName.
        DialogResult = true;
    }

    private void Cancel_Click(object sender, RoutedEventArgs e) => DialogResult = false;
}
