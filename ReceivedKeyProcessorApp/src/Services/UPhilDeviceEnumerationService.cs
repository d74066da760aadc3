using System.Management;
using System.Text.RegularExpressions;

namespace ReceivedKeyProcessorApp.Services;

/// <summary>
/// Lists the uPhil USB adapters that Windows knows (Win32_PnPEntity entries whose name carries
/// "uPhil"), with the COM port each one has once its firmware is loaded.
/// </summary>
public class UPhilDeviceEnumerationService
{
    public class UPhilDevice
    {
        /// <summary>PnP device ID, USB\VID_xxxx&amp;PID_xxxx\serial.</summary>
        public string DeviceId { get; set; } = "";

        /// <summary>COMn, or empty while the adapter is unprogrammed.</summary>
        public string PortName { get; set; } = "";

        /// <summary>The device name without its port, e.g. the Easy DS-101 model.</summary>
        public string Classification { get; set; } = "";

        public string VidPid { get; set; } = "";

        public bool Present { get; set; }

        /// <summary>Present, with a COM port that no other program holds open.</summary>
        public bool Available { get; set; }
    }

    /// <summary>
    /// WMI exists only on Windows; elsewhere the list is empty.
    /// </summary>
    public List<UPhilDevice> EnumerateDevices()
    {
        var devices = new List<UPhilDevice>();
        if (!OperatingSystem.IsWindows())
            return devices;

        using var searcher = new ManagementObjectSearcher(
            "SELECT DeviceID, Name, Present FROM Win32_PnPEntity WHERE Name LIKE '%uPhil%'");
        foreach (ManagementBaseObject entity in searcher.Get())
        {
            var name = entity["Name"] as string ?? "";
            var deviceId = entity["DeviceID"] as string ?? "";
            var port = Regex.Match(name, @"\((COM\d+)\)");
            var vidPid = Regex.Match(deviceId, @"VID_(\w{4})&PID_(\w{4})", RegexOptions.IgnoreCase);
            var device = new UPhilDevice
            {
                DeviceId = deviceId,
                PortName = port.Success ? port.Groups[1].Value : "",
                Classification = port.Success ? name.Remove(port.Index).Trim() : name,
                VidPid = vidPid.Success ? $"{vidPid.Groups[1].Value}:{vidPid.Groups[2].Value}" : "",
                Present = entity["Present"] as bool? ?? true,
            };
            device.Available = device.Present && device.PortName != "" && CanOpen(device.PortName);
            devices.Add(device);
        }

        return devices;
    }

    /// <summary>
    /// A port that another program holds open refuses to open, which shows the adapter as busy.
    /// </summary>
    private static bool CanOpen(string portName)
    {
        try
        {
            using var port = new UPhilSerialPort(portName);
            port.Open();
            return true;
        }
        catch (Exception ex) when (ex is UnauthorizedAccessException or IOException)
        {
            return false;
        }
    }
}
