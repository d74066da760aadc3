using ReceivedKeyProcessorApp.Services;
using ReceivedKeyProcessorApp.ViewModels;
using Xunit;
using UPhilDevice = ReceivedKeyProcessorApp.Services.UPhilDeviceEnumerationService.UPhilDevice;

namespace ReceivedKeyProcessorApp.Tests;

public class UPhilTests
{
    /// <summary>
    /// A device counts as available only when it is present and has a port.
    /// </summary>
    private static UPhilDevice Device(string serial, bool present, string port = "") => new()
    {
        DeviceId = @"USB\VID_1234&PID_5678\" + serial, PortName = port, Classification = "uPhil",
        VidPid = "1234:5678", Present = present, Available = present && port != ""
    };

    [Fact]
    public void LoadDevicesListsOnlyPresentAdaptersAndSelectsThePreferredOne()
    {
        var log = new List<string>();
        var panel = new UPhilAdapterPanelViewModel("Panel 2", 2, new UPhilDeviceEnumerationService(), log.Add);
        var devices = new[] { Device("A1", true, "COM3"), Device("B2", false), Device("C3", true, "COM4") };

        panel.LoadDevices(devices, devices[2].DeviceId);
        // The last two characters of the ID are the serial; B2 is absent, so it is left out.
        Assert.Equal(new[] { "A1", "C3" }, panel.Devices.Select(d => d.DeviceId[^2..]));
        Assert.Same(devices[2], panel.SelectedDevice);
        Assert.Equal("C3", panel.SelectedSerial);

        // A preferred adapter that is not present falls back to the first present one.
        panel.LoadDevices(devices, devices[1].DeviceId);
        Assert.Same(devices[0], panel.SelectedDevice);
    }

    [Fact]
    public void PageLoadWithoutWindowsDeviceManagementFindsNoAdapters()
    {
        var page = new UPhilRoundTripViewModel();

        page.AfterViewLoaded();

        // With nothing enumerated, the count line is the only result shown.
        Assert.Equal("0 uPhil adapter(s) present.", Assert.Single(page.ListboxResults));
        Assert.Equal("No device selected.", page.Panel1.DeviceSummary);
        Assert.Empty(page.Panel2.Devices);
    }

    [Fact]
    public async Task IdentifyWithoutAPortLogsAWarning()
    {
        var log = new List<string>();
        var panel = new UPhilAdapterPanelViewModel("Panel 1", 1, new UPhilDeviceEnumerationService(), log.Add);
        // The adapter is present but has no port, so identify can only log a warning.
        panel.LoadDevices(new[] { Device("A1", true) }, "");

        await panel.ApplyIdentifyColor();

        Assert.Equal("[Panel 1] WARNING: no device selected; identify color not set.", Assert.Single(log));
    }

    [Fact]
    public void IdentifySequencesDifferInColorAndHoldOnlyAtCommands()
    {
        Assert.NotEqual(UPhilAtCommandBuilder.IdentifyColorName(1), UPhilAtCommandBuilder.IdentifyColorName(2));
        var panel1 = UPhilAtCommandBuilder.BuildIdentifySequence(1).SelectMany(s => s.RawCommands).ToList();
        var panel2 = UPhilAtCommandBuilder.BuildIdentifySequence(2).SelectMany(s => s.RawCommands).ToList();

        // Each raw command must be a single AT+NAME=VALUE ending in a bare carriage return.
        Assert.All(panel1.Concat(panel2), raw => Assert.Matches(@"^AT\+\w+=\w+\r$", raw));
        // The two panels' sequences must differ so that two attached adapters can be told apart.
        Assert.NotEqual(panel1, panel2);
    }
}
