/*
 * Code-behind for a page whose state lives in a TestKeyGenerationViewModel. The constructor
 * creates the view model and makes it the data context. Once the page loads, it waits for the view
 * model to initialize and then forces upper-case input on three text boxes. Each reset icon click
 * forwards to one of the view model's reset commands.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ReceivedKeyProcessorApp.ViewModels;

namespace ReceivedKeyProcessorApp.Views
{
    /// <summary>
    /// Interaction logic for TestKeyGenerationPage.xaml
    /// </summary>
    public partial class TestKeyGenerationPage : Page
    {
        private readonly TestKeyGenerationViewModel _viewModel;

        public TestKeyGenerationPage()
        {
            InitializeComponent();
            _viewModel = new TestKeyGenerationViewModel();
            DataContext = _viewModel;
            // Initialization waits for Loaded because a constructor cannot await, while the async
            // Page_Loaded handler can.
            this.Loaded += Page_Loaded;
        }

        private async void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // The casing settings below run only after InitializeAsync completes, and the null
            // checks skip any text box that does not exist.
            await _viewModel.InitializeAsync();

            // Explicitly set CharacterCasing for title short/edition textboxes
            if (ShortTitleTextBox != null)
                ShortTitleTextBox.CharacterCasing = CharacterCasing.Upper;
            if (StartingEditionTextBox != null)
                StartingEditionTextBox.CharacterCasing = CharacterCasing.Upper;
            if (EndingEditionTextBox != null)
                EndingEditionTextBox.CharacterCasing = CharacterCasing.Upper;
        }

        #region Reset Icon Handlers

        private void BasicInformationResetIcon_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The null-conditional call makes a click do nothing when the command is unset, and no
            // command parameter is passed.
            _viewModel.ResetBasicInformationCommand?.Execute(null);
        }

        private void KeyPropertiesResetIcon_MouseDown(object sender, MouseButtonEventArgs e)
        {
            _viewModel.ResetKeyPropertiesCommand?.Execute(null);
        }

        private void DateAndPeriodResetIcon_MouseDown(object sender, MouseButtonEventArgs e)
        {
            _viewModel.ResetDateAndPeriodCommand?.Execute(null);
        }

        private void AdditionalSettingsResetIcon_MouseDown(object sender, MouseButtonEventArgs e)
        {
            _viewModel.ResetAdditionalSettingsCommand?.Execute(null);
        }

        #endregion
    }
}
