/*
 * Contract for view models told when navigation enters them and when it leaves.
 */
namespace ReceivedKeyProcessorApp.Contracts.ViewModels;

public interface INavigationAware
{
    void OnNavigatedTo(object parameter);

    void OnNavigatedFrom();
}
