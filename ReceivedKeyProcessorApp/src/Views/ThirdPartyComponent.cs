/*
 * Describes one third-party component for data binding. Each attributed private field gets a
 * generated public property that raises change notifications, and every value starts as an empty
 * string rather than null.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace ReceivedKeyProcessorApp.Views
{
    public partial class ThirdPartyComponent : ObservableObject
    {
        [ObservableProperty]
        private string package = string.Empty;

        [ObservableProperty]
        private string version = string.Empty;

        [ObservableProperty]
        private string license = string.Empty;

        [ObservableProperty]
        private string author = string.Empty;

        [ObservableProperty]
        private string country = string.Empty;

        [ObservableProperty]
        private string licenseText = string.Empty;
    }
}
