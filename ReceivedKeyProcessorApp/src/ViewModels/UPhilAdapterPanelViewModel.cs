using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ReceivedKeyProcessorApp.Services;
using ReceivedKeyProcessorApp.ViewModels;

namespace ReceivedKeyProcessorApp.ViewModels
{
    /// <summary>
    /// ViewModel for a single uPhil panel (Panel 1 or Panel 2).
    /// </summary>
    public partial class UPhilAdapterPanelViewModel : ObservableObject
    {
        private readonly UPhilDeviceEnumerationService _enumerationService;
        private readonly Action<string> _log;

        public UPhilAdapterPanelViewModel(string title, int panelNumber, UPhilDeviceEnumerationService enumerationService, Action<string> log)
        {
            Title = title;
            PanelNumber = panelNumber;
            _enumerationService = enumerationService;
            _log = log;
            // The preview is fixed text, so setting it once here is enough.
            UpdateCommandPreview();
        }

        [ObservableProperty]
        private string title;

        public int PanelNumber { get; }

        /// <summary>Full device list from the USB enumerator (used to resolve friendly names).</summary>
        private List<UPhilDeviceEnumerationService.UPhilDevice> _allDevices = new();

        /// <summary>Only PRESENT devices (live list).</summary>
        [ObservableProperty]
        private ObservableCollection<UPhilDeviceEnumerationService.UPhilDevice> devices =
            new ObservableCollection<UPhilDeviceEnumerationService.UPhilDevice>();

        [ObservableProperty] private UPhilDeviceEnumerationService.UPhilDevice selectedDevice;

        [ObservableProperty] private string commandPreview = "";

        public bool IsEasyDevice
            => SelectedDevice?.Classification.Contains("Easy", StringComparison.OrdinalIgnoreCase) == true;

        public string SelectedSerial
            => SelectedDevice?.DeviceId.Substring(SelectedDevice.DeviceId.LastIndexOf('\\') + 1) ?? "";

        public string DeviceSummary
        {
            get
            {
                if (SelectedDevice == null) return "No device selected.";
                var d = SelectedDevice;
                var comText = string.IsNullOrEmpty(d.PortName) ? "No COM port (unprogrammed — firmware will load automatically)" : d.PortName;
                var presence = d.Available ? "Available" : d.Present ? "Busy" : "Not present";
                var led = IsEasyDevice ? " · LED: Blue (fixed)" : "";
                return $"{d.Classification} · VID:PID {d.VidPid} · {comText} · {presence}{led} · S/N {SelectedSerial}";
            }
        }

        /// <summary>
        /// Summary, Easy flag and serial are all computed from SelectedDevice and raise no
        /// notification of their own, so the UI refreshes them only through these calls.
        /// </summary>
        partial void OnSelectedDeviceChanged(UPhilDeviceEnumerationService.UPhilDevice value)
        {
            OnPropertyChanged(nameof(DeviceSummary));
            OnPropertyChanged(nameof(IsEasyDevice));
            OnPropertyChanged(nameof(SelectedSerial));
        }

        private void UpdateCommandPreview()
        {
            // Fixed test matrix — the configuration commands the setup test applies; the operator
            // never types these.
            CommandPreview = "Test matrix: DS-101 64k (wakeup off, double 7E) | RS-232 9600 null-modem | DS-102 3K (DS102Test self-configures)";
        }

        /// <summary>
        /// Shows every adapter currently present on USB and auto-selects one for this panel.
        /// If preferredDeviceId is a present device, that’s preselected; otherwise the first present device.
        /// This is the "show both, default one" behavior.
        /// </summary>
        public void LoadDevices(IEnumerable<UPhilDeviceEnumerationService.UPhilDevice> allDevices, string preferredDeviceId)
        {
            // The list is copied so that later changes to the caller's sequence do not alter the
            // stored list, and it is enumerated only once.
            _allDevices = allDevices.ToList();
            var present = _allDevices.Where(d => d.Present).ToList();
            Devices = new ObservableCollection<UPhilDeviceEnumerationService.UPhilDevice>(present);
            OnPropertyChanged(nameof(Devices));
            // A preferred ID that is absent or not present falls back to the first present device;
            // with no present devices the selection becomes null, so the summary shows "No device
            // selected."
            SelectedDevice = present.FirstOrDefault(d => d.DeviceId == preferredDeviceId) ?? present.FirstOrDefault();
        }

        /// <summary>
        /// Selects the specific USB adapter (by PnP DeviceID). A null ID clears the selection;
        /// an ID that no listed device carries keeps the current selection.
        /// </summary>
        public void SelectDeviceById(string deviceId)
        {
            if (deviceId == null) { SelectedDevice = null; return; }
            SelectedDevice = Devices.FirstOrDefault(d => d.DeviceId == deviceId) ?? SelectedDevice;
        }

        /// <summary>
        /// Sets the test LED to this panel’s identify color.
        /// The Easy DS-101’s LED is factory-fixed blue and cannot change color.
        /// </summary>
        [RelayCommand]
        public async Task ApplyIdentifyColor()
        {
            // The selection is captured once so that a change during the awaited write cannot
            // switch ports partway through.
            var device = SelectedDevice;
            // A device with no COM port cannot be written to, so it is reported the same way as
            // having no selection.
            if (device == null || string.IsNullOrEmpty(device.PortName))
            { _log($"[{Title}] WARNING: no device selected; identify color not set."); return; }

            // Easy adapters get no commands at all, and success is logged without opening the
            // port.
            if (IsEasyDevice)
            {
                _log($"[{Title}] Easy DS-101 ({device.PortName}) — LED is fixed blue; identified by serial {SelectedSerial}.");
                return;
            }

            var steps = UPhilAtCommandBuilder.BuildIdentifySequence(PanelNumber);
            try
            {
                await Task.Run(async () =>
                {
                    // The port is opened, written and disposed on a worker thread so the UI does
                    // not block during the pauses between commands.
                    using var port = new UPhilSerialPort(device.PortName);
                    port.Open();
                    // The port settles for 100 ms after opening, then each raw command is followed
                    // by a 120 ms gap; e.g. 5 commands take about 100 + 5 × 120 = 700 ms.
                    await Task.Delay(100);
                    foreach (var step in steps)
                        foreach (var raw in step.RawCommands)
                        {
                            port.Write(System.Text.Encoding.ASCII.GetBytes(raw));
                            await Task.Delay(120);
                        }
                    port.Close();
                });
                _log($"[{Title}] {device.PortName} configured + LED = {UPhilAtCommandBuilder.IdentifyColorName(PanelNumber)}.");
            }
            catch (Exception ex)
            {
                _log($"[{Title}] ERROR: could not apply the identify color to {device.PortName}: {ex.Message}");
            }
        }
    }
}
