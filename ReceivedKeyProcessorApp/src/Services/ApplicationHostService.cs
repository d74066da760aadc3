using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using ReceivedKeyProcessorApp.Contracts.Activation;
using ReceivedKeyProcessorApp.Contracts.Services;
using ReceivedKeyProcessorApp.Contracts.Views;
using ReceivedKeyProcessorApp.ViewModels;

namespace ReceivedKeyProcessorApp.Services;

/// <summary>
/// Started by the host: restores the persisted data, shows the shell window and navigates to the
/// start page; on stop it persists the data.
/// </summary>
public class ApplicationHostService : IHostedService
{
    private readonly IServiceProvider _serviceProvider;
    private readonly INavigationService _navigationService;
    private readonly IPersistAndRestoreService _persistAndRestoreService;
    private readonly ISettingsService _settingsService;
    private readonly IEnumerable<IActivationHandler> _activationHandlers;
    private IShellWindow? _shellWindow;
    private bool _isInitialized;

    public ApplicationHostService(IServiceProvider serviceProvider, INavigationService navigationService,
        IPersistAndRestoreService persistAndRestoreService, ISettingsService settingsService,
        IEnumerable<IActivationHandler> activationHandlers)
    {
        _serviceProvider = serviceProvider;
        _navigationService = navigationService;
        _persistAndRestoreService = persistAndRestoreService;
        _settingsService = settingsService;
        _activationHandlers = activationHandlers;
    }

    public async Task StartAsync(CancellationToken cancellationToken)
    {
        // Restore runs only on the first start. Activation handlers below run on every call.
        if (!_isInitialized)
        {
            _persistAndRestoreService.RestoreData();
        }

        // On the first call this runs after restore and before the shell exists. A handler
        // therefore cannot rely on the shell window or navigation.
        foreach (var handler in _activationHandlers.Where(h => h.CanHandle()))
        {
            await handler.HandleAsync();
        }

        if (!_isInitialized)
        {
            _shellWindow = _serviceProvider.GetRequiredService<IShellWindow>();
            // The frame must be handed over before any NavigateTo call.
            _navigationService.Initialize(_shellWindow.GetNavigationFrame());
            _shellWindow.ShowWindow();
            // SettingsModel.StartupPage names a page by its view model without the suffix ("Main").
            string startupPage = _settingsService.LoadSettings().StartupPage;
            _navigationService.NavigateTo(string.IsNullOrEmpty(startupPage)
                ? typeof(MainViewModel).FullName!
                : startupPage + "ViewModel");
            // Set last. If an earlier step throws, the next StartAsync repeats restore and shell
            // setup.
            _isInitialized = true;
        }
    }

    public Task StopAsync(CancellationToken cancellationToken)
    {
        // Runs on every stop, even if StartAsync never finished initializing.
        _persistAndRestoreService.PersistData();
        return Task.CompletedTask;
    }
}
