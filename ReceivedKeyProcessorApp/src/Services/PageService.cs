/*
 * Maps each view model type, by its full name, to the page type shown for it, and hands out page
 * instances from the dependency injection container. The constructor registers every pair through
 * Configure. GetPageType resolves a key with progressively looser matching, and GetPage turns the
 * resolved type into an instance through the service provider. Access to the shared map is
 * serialised by locking on the map itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using ReceivedKeyProcessorApp.Contracts.Services;
using ReceivedKeyProcessorApp.Views;
using ReceivedKeyProcessorApp.ViewModels;
using CommunityToolkit.Mvvm.ComponentModel;

namespace ReceivedKeyProcessorApp.Services;

public class PageService : IPageService
{
    private readonly IServiceProvider _serviceProvider;
    /// <summary>
    /// Keyed by the view model's full type name. Each page type appears in it at most once.
    /// </summary>
    private readonly Dictionary<string, Type> _pages = new Dictionary<string, Type>();

    public PageService(IServiceProvider serviceProvider)
    {
        _serviceProvider = serviceProvider;
        Configure<MainViewModel, MainPage>();
        Configure<MissionPlanViewModel, MissionPlanPage>();
        Configure<DatabaseViewModel, DatabasePage>();
        Configure<TestKeyGenerationViewModel, TestKeyGenerationPage>();
        Configure<LogViewerViewModel, LogViewerPage>();
        Configure<SettingsViewModel, SettingsPage>();
        Configure<FDUViewerViewModel, FDUViewerPage>();
        Configure<SendKeysViewModel, SendKeysPage>();
        Configure<UPhilRoundTripViewModel, UPhilRoundTripPage>();
        Configure<EcuManagerViewModel, EcuManagerPage>();
        Configure<SoiManagerViewModel, SoiManagerPage>();
    }

    public Type GetPageType(string key)
    {
        lock (_pages)
        {
            // Lookup falls back in three steps: the exact key, then a case-insensitive key, then
            // any key ending with the text after the last dot, so 'MainViewModel' alone resolves
            // to the registered full name. If several keys share that suffix, whichever the
            // dictionary enumerates first wins.
            if (_pages.TryGetValue(key, out var value))
            {
                return value;
            }
            KeyValuePair<string, Type> kvp = _pages.FirstOrDefault(p => p.Key.Equals(key, StringComparison.OrdinalIgnoreCase));
            // A default KeyValuePair has a null Key, which is how a failed FirstOrDefault is
            // detected.
            if (kvp.Key != null)
            {
                return kvp.Value;
            }
            string? requestedTypeName = key.Split('.').LastOrDefault();
            if (!string.IsNullOrEmpty(requestedTypeName))
            {
                KeyValuePair<string, Type> match = _pages.FirstOrDefault(p => p.Key.EndsWith(requestedTypeName, StringComparison.OrdinalIgnoreCase));
                if (match.Key != null)
                {
                    return match.Value;
                }
            }
            throw new ArgumentException($"Page not found: '{key}'.\nAvailable pages:\n{string.Join("\n", _pages.Keys.OrderBy(k => k).Select(k => "  - " + k))}\nDid you forget to call PageService.Configure?");
        }
    }

    public Page GetPage(string key)
    {
        Type pageType = GetPageType(key);
        // The page type must itself be registered in the service provider. If GetService returns
        // null or an object that is not a Page, the call throws.
        if (_serviceProvider.GetService(pageType) is Page result)
        {
            return result;
        }
        throw new InvalidOperationException("Could not create page instance for " + pageType.FullName);
    }

    private void Configure<VM, V>() where VM : ObservableObject where V : Page
    {
        lock (_pages)
        {
            string key = typeof(VM).FullName ?? "";
            // Both the view model key and the page type must be new, which keeps the map
            // one-to-one. A repeated registration throws during construction.
            if (_pages.ContainsKey(key))
            {
                throw new ArgumentException("The key " + key + " is already configured in PageService");
            }
            Type type = typeof(V);
            if (_pages.Any((KeyValuePair<string, Type> p) => p.Value == type))
            {
                throw new ArgumentException("This type is already configured with key " + _pages.First<KeyValuePair<string, Type>>((KeyValuePair<string, Type> p) => p.Value == type).Key);
            }
            _pages.Add(key, type);
        }
    }
}
