/*
 * Holds one status and reason for a key checked against a radio and exposes display forms of that
 * status for a WPF view. The icon, text and colour are all computed from Status on each read, and
 * any value outside the three named cases falls to an empty string or gray.
 */
using System.Windows.Media;
using CommunityToolkit.Mvvm.ComponentModel;

namespace ReceivedKeyProcessorApp.Services
{
    /// <summary>
    /// Result of validating a RADIO KEYMAT key against the selected radio
    /// </summary>
    public partial class RadioValidityResult : ObservableObject
    {
        /// <summary>
        /// The toolkit generates a public Status property from this field that raises change
        /// notifications.
        /// </summary>
        [ObservableProperty]
        private RadioValidityStatus _status;

        [ObservableProperty]
        private string _reason = string.Empty;

        public string StatusIcon => Status switch
        {
            RadioValidityStatus.Valid => "✅",
            RadioValidityStatus.Invalid => "❌", 
            RadioValidityStatus.Unknown => "?",
            _ => ""
        };

        public string StatusText => Status switch
        {
            RadioValidityStatus.Valid => "Valid",
            RadioValidityStatus.Invalid => "Invalid",
            RadioValidityStatus.Unknown => "Unknown",
            _ => ""
        };

        /// <summary>
        /// Each read creates a new brush rather than reusing a shared one.
        /// </summary>
        public Brush StatusColor => Status switch
        {
            RadioValidityStatus.Valid => new SolidColorBrush(Colors.Green),
            RadioValidityStatus.Invalid => new SolidColorBrush(Colors.Red),
            RadioValidityStatus.Unknown => new SolidColorBrush(Colors.Orange),
            _ => new SolidColorBrush(Colors.Gray)
        };
    }
}
