/*
 * Contract mapping a string key to a WPF page type or page instance.
 */
using System.Windows.Controls;

namespace ReceivedKeyProcessorApp.Contracts.Services;

public interface IPageService
{
    Type GetPageType(string key);
    Page GetPage(string key);
}
