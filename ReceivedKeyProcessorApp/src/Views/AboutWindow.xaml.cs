/*
 * Code-behind for the About window. It sets an AboutViewModel as the data context and, once the
 * window has loaded, writes diagnostics about the logo to a console logger. The Loaded handler
 * looks up the named image and border controls and logs their rendered size, visibility and
 * source. It then decodes the logo separately from its pack URI to see whether the resource itself
 * can be read. Nothing in the handler changes what the window displays; it only logs.
 */
using System;
using System.Windows;
using ReceivedKeyProcessorApp.ViewModels;
using Microsoft.Extensions.Logging;

namespace ReceivedKeyProcessorApp.Views
{
    public partial class AboutWindow
    {
        /// <summary>
        /// A static logger built from its own LoggerFactory with a console provider and shared by
        /// every AboutWindow instance.
        /// </summary>
        private static readonly ILogger<AboutWindow> _logger =
            LoggerFactory.Create(builder => builder.AddConsole())
                .CreateLogger<AboutWindow>();

        public AboutWindow()
        {
            InitializeComponent();
            // Assigned after InitializeComponent, so the XAML bindings resolve against this view
            // model once it is set.
            DataContext = new AboutViewModel();
            
            _logger.LogInformation("AboutWindow initialized");
            
            // Add loaded diagnostics
            this.Loaded += AboutWindow_Loaded;
        }

        /// <summary>
        /// Runs after layout, so ActualWidth and ActualHeight hold rendered sizes; read earlier,
        /// they would still be zero.
        /// </summary>
        private void AboutWindow_Loaded(object sender, RoutedEventArgs e)
        {
            _logger.LogInformation("AboutWindow loaded - checking image status");
            
            // Check image
            var image = FindName("EvbeVoLogoImage") as System.Windows.Controls.Image;
            // The result is null both when no element has that name and when the named element is
            // not an Image. Both cases log "not found".
            if (image != null)
            {
                _logger.LogInformation($"Image control found. Source: {image.Source}");
                _logger.LogInformation($"Image control actual width: {image.ActualWidth}, height: {image.ActualHeight}");
                _logger.LogInformation($"Image control visibility: {image.Visibility}");
                _logger.LogInformation($"Image control opacity: {image.Opacity}");
                
                if (image.Source != null)
                {
                    _logger.LogInformation("Image source type: " + image.Source.GetType().Name);
                    
                    // Only a BitmapImage source exposes PixelWidth and UriSource here; other
                    // source types log just their type name.
                    if (image.Source is System.Windows.Media.Imaging.BitmapImage bitmapImage)
                    {
                        _logger.LogInformation($"BitmapImage pixel width: {bitmapImage.PixelWidth}, height: {bitmapImage.PixelHeight}");
                        _logger.LogInformation($"BitmapImage UriSource: {bitmapImage.UriSource}");
                    }
                }
                else
                {
                    _logger.LogWarning("Image control source is null!");
                }
            }
            else
            {
                _logger.LogError("Image control not found!");
            }
            
            // Check border
            var border = FindName("EvbeVoLogoBorder") as System.Windows.Controls.Border;
            if (border != null)
            {
                _logger.LogInformation($"Border control found. Width: {border.ActualWidth}, height: {border.ActualHeight}");
                _logger.LogInformation($"Border control visibility: {border.Visibility}");
                _logger.LogInformation($"Border control background: {border.Background}");
                
                // Checks that the image is the direct child of the border. A null child logs an
                // empty type name through the ?. operator.
                if (border.Child is System.Windows.Controls.Image childImage)
                {
                    _logger.LogInformation("Image found as child of Border");
                    _logger.LogInformation($"Child image source: {childImage.Source}");
                }
                else
                {
                    _logger.LogWarning("Border child is not an Image, it's: " + border.Child?.GetType().Name);
                }
            }
            else
            {
                _logger.LogError("Border control not found!");
            }
            
            // Try to force load the image
            try
            {
                var packUri = "pack://application:,,,/images/EvbeVo.png";
                _logger.LogInformation("Attempting to load image from pack URI: " + packUri);
                
                // This is just for logging/debugging
                var bitmapImage = new System.Windows.Media.Imaging.BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.UriSource = new Uri(packUri, UriKind.RelativeOrAbsolute);
                bitmapImage.EndInit();
                
                _logger.LogInformation($"Manual image load successful. PixelWidth: {bitmapImage.PixelWidth}, PixelHeight: {bitmapImage.PixelHeight}");
                
                // Check if the image is actually loading
                if (bitmapImage.PixelWidth > 0 && bitmapImage.PixelHeight > 0)
                {
                    _logger.LogInformation("Image appears to be loaded correctly");
                }
                else
                {
                    _logger.LogWarning("Image dimensions are zero, may not be loaded correctly");
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to manually load the image");
            }
        }
    }
}
