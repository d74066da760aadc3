using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using ReceivedKeyProcessorApp.Services;

namespace ReceivedKeyProcessorApp.ViewModels;

/// <summary>
/// UPhil Round Trip page: the two adapter panels, each showing every uPhil adapter present and
/// defaulting to its own one, and the output list both panels log into.
/// </summary>
public partial class UPhilRoundTripViewModel : ObservableObject
{
    private readonly UPhilDeviceEnumerationService _enumerationService = new();

    public UPhilRoundTripViewModel()
    {
        Panel1 = new UPhilAdapterPanelViewModel("Panel 1", 1, _enumerationService, ListboxResults.Add);
        Panel2 = new UPhilAdapterPanelViewModel("Panel 2", 2, _enumerationService, ListboxResults.Add);
    }

    public ObservableCollection<string> ListboxResults { get; } = new();

    public UPhilAdapterPanelViewModel Panel1 { get; }

    public UPhilAdapterPanelViewModel Panel2 { get; }

    /// <summary>
    /// Panel 1 defaults to the first present adapter and Panel 2 to the second (or to the first
    /// when only one is present).
    /// </summary>
    public void AfterViewLoaded()
    {
        var devices = _enumerationService.EnumerateDevices();
        var present = devices.Where(d => d.Present).ToList();
        Panel1.LoadDevices(devices, present.ElementAtOrDefault(0)?.DeviceId ?? "");
        Panel2.LoadDevices(devices, present.ElementAtOrDefault(1)?.DeviceId ?? "");
        ListboxResults.Add($"{present.Count} uPhil adapter(s) present.");
    }

    /// <summary>
    /// Identify opens and disposes its port each time, so leaving the page has nothing to close.
    /// </summary>
    public void OnPageLeft()
    {
    }
}
