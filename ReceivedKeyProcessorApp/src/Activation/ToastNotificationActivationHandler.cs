/*
 * Brings the open shell window to the front when the app is started from a toast. It detects that
 * case by a non-empty configuration value under ActivationArguments, and HandleAsync only acts on
 * windows that already exist.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using ReceivedKeyProcessorApp.Contracts.Activation;
using ReceivedKeyProcessorApp.Contracts.Services;
using ReceivedKeyProcessorApp.Contracts.Views;

namespace ReceivedKeyProcessorApp.Activation;

public class ToastNotificationActivationHandler : IActivationHandler
{
    private readonly IConfiguration _config;
    private readonly IServiceProvider _serviceProvider;
    private readonly INavigationService _navigationService;

    public ToastNotificationActivationHandler(IConfiguration config, IServiceProvider serviceProvider, INavigationService navigationService)
    {
        _config = config;
        _serviceProvider = serviceProvider;
        _navigationService = navigationService;
    }

    public const string ActivationArguments = "ToastNotificationActivationArguments";

    public bool CanHandle()
    {
        return string.IsNullOrEmpty(_config[ActivationArguments]) == false;
    }

    public async Task HandleAsync()
    {
        // With no IShellWindow open the method finishes without doing anything. Otherwise it
        // activates MainWindow and sets a Minimized window back to Normal so it becomes visible.
        if (System.Windows.Application.Current.Windows.OfType<IShellWindow>().Count() != 0)
        {
            System.Windows.Application.Current.MainWindow.Activate();
            if (System.Windows.Application.Current.MainWindow.WindowState == WindowState.Minimized)
                System.Windows.Application.Current.MainWindow.WindowState = WindowState.Normal;
        }

        // Awaiting a completed task fits the Task-returning signature while the work itself runs
        // synchronously.
        await Task.CompletedTask;
    }
}
