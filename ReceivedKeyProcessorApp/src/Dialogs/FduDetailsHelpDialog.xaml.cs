/*
 * WPF window code-behind that loads its XAML content on construction and closes itself from a
 * click handler.
 */
using System.Windows;

namespace ReceivedKeyProcessorApp.Dialogs
{
    public partial class FduDetailsHelpDialog : Window
    {
        public FduDetailsHelpDialog()
        {
            // Builds the window's XAML-defined content; without this call the window would open
            // empty.
            InitializeComponent();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
