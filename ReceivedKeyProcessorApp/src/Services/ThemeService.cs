using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Shapes;
using ReceivedKeyProcessorApp.Models;
using ReceivedKeyProcessorApp.Views;
using MahApps.Metro.Controls;

namespace ReceivedKeyProcessorApp.Services;

/// <summary>
/// Service for managing application themes and accent colors
/// </summary>
public class ThemeService : IThemeService
{
    /// <summary>
    /// Both fields begin at the enum defaults, so GetCurrentTheme, ToggleTheme and SetAccent act on
    /// those until SetTheme is first called.
    /// </summary>
    private AppTheme _currentTheme;
    private AccentColor _currentAccent;

    /// <summary>
    /// Sets the application theme and accent color
    /// </summary>
    /// <param name="theme">The theme to apply</param>
    /// <param name="accent">The accent color to apply</param>
    public void SetTheme(AppTheme theme, AccentColor accent)
    {
        try
        {
            // The new values are stored before any resources are touched, so a failure partway
            // through still leaves these fields reporting the requested theme.
            _currentTheme = theme;
            _currentAccent = accent;
            
            // Apply theme resources immediately and recursively
            ApplyThemeResources(theme, accent);
            
            Debug.WriteLine($"?? ThemeService: Applied theme {theme} with accent {accent}");
        }
        catch (Exception ex)
        {
            Debug.WriteLine($"? ThemeService: Failed to apply theme: {ex.Message}");
        }
    }

    /// <summary>
    /// Applies theme resources to the application with immediate visual feedback
    /// </summary>
    /// <param name="theme">The theme to apply</param>
    /// <param name="accent">The accent color to apply</param>
    private void ApplyThemeResources(AppTheme theme, AccentColor accent)
    {
        // The steps run in order: the MahApps dictionary is swapped first, window colours are set
        // next, and the shared brush keys and the visual refresh come last.
        try
        {
            // Update the main MahApps theme first - this is critical for immediate changes
            UpdateMahAppsTheme(theme, accent);
            
            // Update windows with more aggressive approach
            UpdateWindowThemes(theme, accent);
            
            // Apply custom theme resources
            var resources = System.Windows.Application.Current.Resources;
            // Each step below catches its own exceptions, so a failed step logs a message and the
            // following steps still run.
            if (resources != null)
            {
                UpdateThemeBrushes(resources, theme, accent);
            }

            // Force update of all windows and controls immediately
            UpdateAllWindows();
            
            Debug.WriteLine($"?? ThemeService: Successfully applied theme {theme} with accent {accent}");
        }
        catch (Exception ex)
        {
            Debug.WriteLine($"? ThemeService: Failed to apply theme resources: {ex.Message}");
        }
    }

    /// <summary>
    /// Updates the MahApps.Metro theme with immediate visual update
    /// </summary>
    private void UpdateMahAppsTheme(AppTheme theme, AccentColor accent)
    {
        try
        {
            var resources = System.Windows.Application.Current.Resources;
            // Without an application resource dictionary no MahApps theme is swapped in at all.
            if (resources == null) return;

            // Remove existing MahApps theme references
            var mahAppsThemeToRemove = resources.MergedDictionaries
                .FirstOrDefault(d => d.Source?.ToString().Contains("MahApps.Metro;component/Styles/Themes/") == true);
            
            if (mahAppsThemeToRemove != null)
            {
                resources.MergedDictionaries.Remove(mahAppsThemeToRemove);
                Debug.WriteLine("?? ThemeService: Removed existing MahApps theme");
            }

            // Create new theme dictionary
            var themeType = theme == AppTheme.Dark ? "Dark" : "Light";
            // MediumBlue and unrecognised values both fall back to the Blue theme, so the file
            // name always comes from this fixed set. For example, Dark with Green gives
            // Dark.Green.xaml.
            var accentColor = accent switch
            {
                AccentColor.Blue => "Blue",
                AccentColor.MediumBlue => "Blue",
                AccentColor.Green => "Green",
                AccentColor.Red => "Red",
                AccentColor.Purple => "Purple",
                AccentColor.Orange => "Orange",
                AccentColor.Teal => "Teal",
                AccentColor.Pink => "Pink",
                _ => "Blue"
            };

            // Assigning Source loads the dictionary immediately, so a missing theme file throws
            // here and is caught below after the old theme has already been removed.
            var mahAppsTheme = new ResourceDictionary
            {
                Source = new Uri($"pack://application:,,,/MahApps.Metro;component/Styles/Themes/{themeType}.{accentColor}.xaml")
            };
            
            // Adding the dictionary at the end of the merged list lets its keys take precedence
            // over dictionaries merged earlier.
            resources.MergedDictionaries.Add(mahAppsTheme);
            Debug.WriteLine($"?? ThemeService: Applied MahApps theme {themeType}.{accentColor}");
        }
        catch (Exception ex)
        {
            Debug.WriteLine($"? ThemeService: Failed to update MahApps theme: {ex.Message}");
        }
    }

    /// <summary>
    /// Updates themes for all open windows and controls
    /// </summary>
    private void UpdateWindowThemes(AppTheme theme, AccentColor accent)
    {
        try
        {
            var isDark = theme == AppTheme.Dark;
            var backgroundColor = isDark ? "#000000" : "#FFFFFF"; // Black or White
            var foregroundColor = isDark ? "#FFFFFF" : "#000000"; // White or Black  
            // This accent table duplicates the one in UpdateThemeBrushes; the two must be kept in
            // step. Pink and Red share the same value here.
            var accentColor = accent switch
            {
                AccentColor.Blue => "#0078D4",
                AccentColor.MediumBlue => "#87CEEB", 
                AccentColor.Green => "#107C10",
                AccentColor.Red => "#E81123",
                AccentColor.Purple => "#6B69D6",
                AccentColor.Orange => "#FF8C00",
                AccentColor.Teal => "#008272",
                AccentColor.Pink => "#E81123",
                _ => "#0078D4"
            };

            // System.Windows.Application.Current.Windows returns a snapshot of the open windows, so windows
            // opened later are not themed by this loop.
            foreach (Window window in System.Windows.Application.Current.Windows)
            {
                if (window != null)
                {
                    // Check if this is our AboutWindow - use specific targeting
                    if (window is AboutWindow aboutWindow)
                    {
                        // AboutWindow is the only window whose descendants are recoloured; every
                        // other window gets only its own Background and Foreground.
                        ApplySimpleAboutWindowTheme(aboutWindow, isDark, backgroundColor, foregroundColor, accentColor);
                    }
                    else
                    {
                        // For other windows, just update basic properties - don't recurse
                        window.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(backgroundColor));
                        // Setting these properties locally overrides any style or DynamicResource
                        // value on the window until it is cleared.
                        window.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(foregroundColor));
                    }
                    
                    Debug.WriteLine($"?? ThemeService: Applied theme to window: {window.GetType().Name}");
                }
            }
        }
        catch (Exception ex)
        {
            Debug.WriteLine($"? ThemeService: Failed to update window themes: {ex.Message}");
        }
    }

    /// <summary>
    /// Apply theme specifically to AboutWindow without recursion issues
    /// </summary>
    private void ApplySimpleAboutWindowTheme(Window window, bool isDark, string backgroundColor, string foregroundColor, string accentColor)
    {
        try
        {
            // Always set the window background
            window.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(backgroundColor));
            
            // Update the window's TextBlocks, Borders and Buttons
            UpdateAboutWindowElements(window, isDark, backgroundColor, foregroundColor, accentColor);
        }
        catch (Exception ex)
        {
            Debug.WriteLine($"?? Error applying simple AboutWindow theme: {ex.Message}");
        }
    }

    /// <summary>
    /// Update specific AboutWindow elements without recursion loops
    /// </summary>
    private void UpdateAboutWindowElements(DependencyObject parent, bool isDark, string backgroundColor, string foregroundColor, string accentColor)
    {
        try
        {
            var childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childrenCount; i++)
            {
                // Every descendant is visited, including elements inside control templates, so
                // template borders and text are recoloured as well.
                var child = VisualTreeHelper.GetChild(parent, i);
                
                // A Border gets the header grey whether or not it actually serves as a header.
                if (child is TextBlock textBlock)
                {
                    // Simple foreground setting without Style modification
                    textBlock.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(foregroundColor));
                }
                else if (child is Border border)
                {
                    // Apply header backgrounds
                    border.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(isDark ? "#1E1E1E" : "#F0F0F0"));
                }
                else if (child is System.Windows.Controls.Button button)
                {
                    // Apply button accent colors
                    button.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(accentColor));
                    // Button text is fixed to white whatever the theme, so it is readable only on
                    // the accent background set just above.
                    button.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFFF"));
                }
                
                // Recursively process children
                UpdateAboutWindowElements(child, isDark, backgroundColor, foregroundColor, accentColor);
            }
        }
        catch (Exception ex)
        {
            Debug.WriteLine($"?? Error updating AboutWindow elements: {ex.Message}");
        }
    }

    /// <summary>
    /// Apply theme specifically to SettingsPage for better immediate update
    /// </summary>
    private void ApplySimpleSettingsPageTheme(Page settingsPage, bool isDark, string backgroundColor, string foregroundColor, string accentColor)
    {
        try
        {
            // Update overall page background
            settingsPage.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(backgroundColor));
            
            // Update specific settings page elements
            UpdateSettingsPageElements(settingsPage, isDark, backgroundColor, foregroundColor, accentColor);
        }
        catch (Exception ex)
        {
            Debug.WriteLine($"?? Error applying simple SettingsPage theme: {ex.Message}");
        }
    }

    /// <summary>
    /// Update specific SettingsPage elements without recursion loops
    /// </summary>
    private void UpdateSettingsPageElements(DependencyObject parent, bool isDark, string backgroundColor, string foregroundColor, string accentColor)
    {
        try
        {
            var childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childrenCount; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                
                // GroupBox and ScrollViewer recurse inside their own branches, so the check below
                // skips them to avoid visiting their subtrees twice.
                if (child is GroupBox groupBox)
                {
                    // Set GroupBox backgrounds - proper black/white for dark/light mode
                    groupBox.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(isDark ? "#000000" : "#FFFFFF"));
                    groupBox.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(foregroundColor));
                    
                    // Recursively update children of the group box
                    UpdateSettingsPageElements(groupBox, isDark, backgroundColor, foregroundColor, accentColor);
                }
                else if (child is TextBlock textBlock)
                {
                    // Update text colors - ensure proper contrast
                    textBlock.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(foregroundColor));
                }
                else if (child is System.Windows.Controls.ComboBox comboBox)
                {
                    // Update ComboBox backgrounds
                    comboBox.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(isDark ? "#3C3C3C" : "#FFFFFF"));
                    comboBox.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(foregroundColor));
                }
                else if (child is System.Windows.Controls.TextBox textBox)
                {
                    // Update TextBox backgrounds
                    textBox.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(isDark ? "#3C3C3C" : "#FFFFFF"));
                    textBox.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(foregroundColor));
                }
                else if (child is System.Windows.Controls.CheckBox checkBox)
                {
                    // Update CheckBox text colors
                    checkBox.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(foregroundColor));
                }
                else if (child is System.Windows.Controls.Button button)
                {
                    // Update Button colors
                    button.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(accentColor));
                    button.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFFF"));
                }
                else if (child is System.Windows.Controls.ScrollViewer scrollViewer)
                {
                    // Update ScrollViewer backgrounds
                    scrollViewer.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(backgroundColor));
                    scrollViewer.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(foregroundColor));
                    
                    // Recursively update ScrollViewer children
                    UpdateSettingsPageElements(scrollViewer, isDark, backgroundColor, foregroundColor, accentColor);
                }
                
                // Recursively process children, skipping types already handled above
                if (!(child is System.Windows.Controls.GroupBox) && !(child is System.Windows.Controls.ScrollViewer))
                {
                    // Every other child, including those already recoloured above, is descended
                    // into here.
                    UpdateSettingsPageElements(child, isDark, backgroundColor, foregroundColor, accentColor);
                }
            }
        }
        catch (Exception ex)
        {
            Debug.WriteLine($"?? Error updating SettingsPage elements: {ex.Message}");
        }
    }

    /// <summary>
    /// Recursively updates control themes
    /// </summary>
    private void UpdateControlThemes(DependencyObject parent, bool isDark, string backgroundColor, string foregroundColor, string accentColor)
    {
        try
        {
            var childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childrenCount; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                
                // A TextBlock is not a Control, so it reaches its own branch; Control and Shape
                // take precedence when both could match.
                if (child is Control control)
                {
                    // Update Control (includes buttons, text boxes, etc.)
                    UpdateControlBasedOnType(control, isDark, backgroundColor, foregroundColor, accentColor);
                }
                else if (child is Shape shape)
                {
                    // Update shapes (rectangles, ellipses, etc.)
                    UpdateShapeBasedOnType(shape, isDark, backgroundColor, foregroundColor, accentColor);
                }
                else if (child is TextBlock textBlock)
                {
                    // Update text blocks
                    textBlock.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(foregroundColor));
                }
                
                // Recursively process children
                UpdateControlThemes(child, isDark, backgroundColor, foregroundColor, accentColor);
            }
        }
        catch (Exception ex)
        {
            Debug.WriteLine($"?? Failed to update control themes: {ex.Message}");
        }
    }

    /// <summary>
    /// Updates a specific control based on its type
    /// </summary>
    private void UpdateControlBasedOnType(Control control, bool isDark, string backgroundColor, string foregroundColor, string accentColor)
    {
        try
        {
            // Skip MahApps HamburgerMenu and related controls
            if (control.Name == "HamburgerMenu" || 
                control.GetType().Name.Contains("Hamburger") ||
                control.GetType().Namespace?.Contains("MahApps") == true)
            {
                return; // Don't theme MahApps controls
            }

            // Special handling for different control types
            if (control is System.Windows.Controls.Button button)
            {
                // Buttons get accent color background
                button.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(accentColor));
                // As in the other helpers, button text is fixed to white regardless of theme.
                button.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFFF"));
            }
            else if (control is System.Windows.Controls.TextBox textBox)
            {
                // Text boxes get main background color
                textBox.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(isDark ? "#1E1E1E" : "#FFFFFF"));
                textBox.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(foregroundColor));
            }
            else if (control is System.Windows.Controls.ComboBox comboBox)
            {
                // Combo boxes get main background color
                comboBox.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(isDark ? "#1E1E1E" : "#FFFFFF"));
                comboBox.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(foregroundColor));
            }
            else if (control is System.Windows.Controls.ListBox listBox)
            {
                // List boxes get main background color
                listBox.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(isDark ? "#1E1E1E" : "#FFFFFF"));
                listBox.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(foregroundColor));
            }
            else if (control is System.Windows.Controls.DataGrid dataGrid)
            {
                // Data grids get main background color  
                dataGrid.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(isDark ? "#1E1E1E" : "#FFFFFF"));
                dataGrid.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(foregroundColor));
            }
            else if (control is System.Windows.Controls.TabControl tabControl)
            {
                // Tab controls get main background color
                tabControl.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(backgroundColor));
                tabControl.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(foregroundColor));
            }
            else
            {
                // Default for other controls
                control.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(backgroundColor));
                control.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(foregroundColor));
            }
        }
        catch (Exception ex)
        {
            Debug.WriteLine($"?? Failed to update control {control.GetType().Name}: {ex.Message}");
        }
    }

    /// <summary>
    /// Updates a specific shape based on its type
    /// </summary>
    private void UpdateShapeBasedOnType(Shape shape, bool isDark, string backgroundColor, string foregroundColor, string accentColor)
    {
        try
        {
            // Special handling for different shape types
            if (shape is System.Windows.Shapes.Rectangle rectangle)
            {
                // Rectangles blend into the background and ellipses take the accent colour; any
                // other shape is left unchanged.
                rectangle.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(backgroundColor));
            }
            else if (shape is System.Windows.Shapes.Ellipse ellipse)
            {
                ellipse.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(accentColor));
            }
        }
        catch (Exception ex)
        {
            Debug.WriteLine($"?? Failed to update shape {shape.GetType().Name}: {ex.Message}");
        }
    }

    /// <summary>
    /// Updates global theme brushes with correct color mapping for light/white theme
    /// </summary>
    private void UpdateThemeBrushes(ResourceDictionary resources, AppTheme theme, AccentColor accent)
    {
        try
        {
            // Pages and windows that refer to these keys through DynamicResource pick up the new
            // brushes; StaticResource references keep the old ones.
            var isDark = theme == AppTheme.Dark;
            
            // Set colors based on theme - proper black/white contrast
            var backgroundColor = isDark ? "#000000" : "#FFFFFF";      // Black or White
            var foregroundColor = isDark ? "#FFFFFF" : "#000000";      // White or Black
            var borderColor = isDark ? "#3F3F46" : "#D0D0D0";          // Darker or lighter gray for border
            var controlBackgroundColor = isDark ? "#1E1E1E" : "#F0F0F0"; // Dark gray or light gray
            // This must match the accent table in UpdateWindowThemes, or windows and shared
            // brushes would show different accents.
            var accentColor = accent switch
            {
                AccentColor.Blue => "#0078D4",
                AccentColor.MediumBlue => "#87CEEB",
                AccentColor.Green => "#107C10", 
                AccentColor.Red => "#E81123",
                AccentColor.Purple => "#6B69D6",
                AccentColor.Orange => "#FF8C00",
                AccentColor.Teal => "#008272",
                AccentColor.Pink => "#E81123", // Red-based pink
                _ => "#0078D4"
            };

            // Update or create brushes with proper frozen brushes for performance
            UpdateOrCreateBrush(resources, "ThemeBackgroundBrush", backgroundColor);
            UpdateOrCreateBrush(resources, "ThemeForegroundBrush", foregroundColor);
            UpdateOrCreateBrush(resources, "ThemeBorderBrush", borderColor);
            UpdateOrCreateBrush(resources, "ThemeControlBackgroundBrush", controlBackgroundColor);
            // Each key is written separately, so a bad hex value fails only that key while the
            // rest are still updated.
            UpdateOrCreateBrush(resources, "ThemeAccentBrush", accentColor);
            
            // Dynamic COMMS LED color - green based on theme
            var commsLedColor = isDark ? "#30D158" : "#0E9F4E"; // Bright green for dark, darker green for light
            // The LED green depends only on light or dark and never on the accent.
            UpdateOrCreateBrush(resources, "CommsLedBrush", commsLedColor);
            
            Debug.WriteLine($"?? ThemeService: Updated brushes for {theme} theme - Background: {backgroundColor}, Foreground: {foregroundColor}");
        }
        catch (Exception ex)
        {
            Debug.WriteLine($"? ThemeService: Failed to update theme brushes: {ex.Message}");
        }
    }

    /// <summary>
    /// Helper method to create or update frozen brushes
    /// </summary>
    private void UpdateOrCreateBrush(ResourceDictionary resources, string key, string colorHex)
    {
        try
        {
            // ColorConverter takes strings such as "#0078D4"; an invalid string throws and is
            // caught below.
            var brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(colorHex));
            // A frozen brush cannot be modified afterwards, so a later change has to replace the
            // dictionary entry with a new brush, as this method does.
            brush.Freeze(); // Freeze the brush for better performance
            // The indexer adds the key if missing and replaces it otherwise, so this method can be
            // called repeatedly with the same key.
            resources[key] = brush;
        }
        catch (Exception ex)
        {
            Debug.WriteLine($"? ThemeService: Failed to update brush {key} with color {colorHex}: {ex.Message}");
        }
    }

    /// <summary>
    /// Forces update of all application windows
    /// </summary>
    private void UpdateAllWindows()
    {
        try
        {
            // Force refresh of all windows
            foreach (Window window in System.Windows.Application.Current.Windows)
            {
                // This only requests a re-render; colours come from the resources and properties
                // already set earlier.
                window.InvalidateVisual();
                
                // Recursively update all child controls to ensure immediate theme application
                UpdateVisualTree(window);
            }
            
            Debug.WriteLine("?? ThemeService: Forced update of all windows and controls");
        }
        catch (Exception ex)
        {
            Debug.WriteLine($"? ThemeService: Failed to update all windows: {ex.Message}");
        }
    }

    /// <summary>
    /// Recursively updates visual elements to ensure theme changes are applied immediately
    /// </summary>
    private void UpdateVisualTree(DependencyObject parent)
    {
        try
        {
            var childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childrenCount; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                
                if (child is FrameworkElement element)
                {
                    // Every element in every window is invalidated, so the cost grows with the
                    // size of the whole visual tree.
                    element.InvalidateVisual();
                }
                
                // Recursively update child elements
                UpdateVisualTree(child);
            }
        }
        catch (Exception ex)
        {
            Debug.WriteLine($"?? ThemeService: Failed to update visual tree: {ex.Message}");
        }
    }

    /// <summary>
    /// Gets the current theme
    /// </summary>
    /// <returns>Current application theme</returns>
    public AppTheme GetCurrentTheme()
    {
        return _currentTheme;
    }

    /// <summary>
    /// Gets the current accent color
    /// </summary>
    /// <returns>Current accent color</returns>
    public AccentColor GetCurrentAccent()
    {
        return _currentAccent;
    }

    /// <summary>
    /// Toggle between light and dark themes
    /// </summary>
    public void ToggleTheme()
    {
        // Any value other than Dark counts as light here, so the toggle always switches to Dark
        // from it.
        var newTheme = _currentTheme == AppTheme.Dark ? AppTheme.Light : AppTheme.Dark;
        SetTheme(newTheme, _currentAccent);
    }

    /// <summary>
    /// Set accent color while keeping current theme
    /// </summary>
    /// <param name="accent">New accent color</param>
    public void SetAccent(AccentColor accent)
    {
        SetTheme(_currentTheme, accent);
    }
}
