/*
 * Declares how callers show a given toast or a built-in sample toast.
 */
using Windows.UI.Notifications;

namespace ReceivedKeyProcessorApp.Contracts.Services;

public interface IToastNotificationsService
{
    void ShowToastNotification(ToastNotification toastNotification);

    void ShowToastNotificationSample();
}
