using System.Windows.Controls;
using System.Windows.Navigation;
using ReceivedKeyProcessorApp.Contracts.Services;
using ReceivedKeyProcessorApp.Contracts.ViewModels;
using ReceivedKeyProcessorApp.Helpers;

namespace ReceivedKeyProcessorApp.Services;

/// <summary>
/// Navigates the shell's frame to the page that IPageService maps to a view model key, and tells
/// INavigationAware view models when they are left and shown.
/// </summary>
public class NavigationService : INavigationService
{
    private readonly IPageService _pageService;
    private Frame? _frame;
    private object? _lastParameterUsed;

    public event EventHandler<string>? Navigated;

    public bool CanGoBack => _frame?.CanGoBack ?? false;

    public NavigationService(IPageService pageService)
    {
        _pageService = pageService;
    }

    public void Initialize(Frame shellFrame)
    {
        // Only the first frame is bound. Later calls are ignored until UnsubscribeNavigation runs.
        if (_frame == null)
        {
            _frame = shellFrame;
            _frame.Navigated += OnNavigated;
        }
    }

    public void UnsubscribeNavigation()
    {
        if (_frame != null)
        {
            _frame.Navigated -= OnNavigated;
        }
        // Cleared so that a later Initialize can bind a new frame.
        _frame = null;
    }

    public void GoBack()
    {
        if (_frame?.CanGoBack == true)
        {
            // Taken before GoBack, because the frame's content changes.
            var viewModelBefore = _frame.GetDataContext();
            _frame.GoBack();
            (viewModelBefore as INavigationAware)?.OnNavigatedFrom();
        }
    }

    public bool NavigateTo(string pageKey, object? parameter = null, bool clearNavigation = false)
    {
        var pageType = _pageService.GetPageType(pageKey);
        // The page already shown is not navigated to again unless a new parameter is given.
        if (_frame == null || (_frame.Content?.GetType() == pageType && (parameter == null || parameter.Equals(_lastParameterUsed))))
        {
            return false;
        }

        // Tag carries clearNavigation to OnNavigated, which clears the journal once the new page
        // is shown.
        _frame.Tag = clearNavigation;
        var viewModelBefore = _frame.GetDataContext();
        bool navigated = _frame.Navigate(_pageService.GetPage(pageKey), parameter);
        if (navigated)
        {
            // Only recorded, and the old view model only told, when the frame accepted the
            // navigation.
            _lastParameterUsed = parameter;
            (viewModelBefore as INavigationAware)?.OnNavigatedFrom();
        }
        return navigated;
    }

    public void CleanNavigation() => _frame?.CleanNavigation();

    private void OnNavigated(object sender, NavigationEventArgs e)
    {
        if (sender is not Frame frame)
        {
            return;
        }
        // Any Tag other than boxed true leaves the journal alone.
        if (frame.Tag is true)
        {
            frame.CleanNavigation();
        }
        var viewModel = frame.GetDataContext();
        (viewModel as INavigationAware)?.OnNavigatedTo(e.ExtraData);
        // A page with no view model reports an empty name.
        Navigated?.Invoke(sender, viewModel?.GetType().FullName ?? string.Empty);
    }
}
