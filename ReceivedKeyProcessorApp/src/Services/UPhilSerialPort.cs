using System.IO.Ports;

namespace ReceivedKeyProcessorApp.Services;

/// <summary>
/// The COM port of one uPhil adapter, opened with the SerialPort defaults to send it AT commands.
/// </summary>
public sealed class UPhilSerialPort : IDisposable
{
    private readonly SerialPort _port;

    public UPhilSerialPort(string portName)
    {
        _port = new SerialPort(portName);
    }

    public void Open() => _port.Open();

    public void Write(byte[] data) => _port.Write(data, 0, data.Length);

    public void Close() => _port.Close();

    public void Dispose() => _port.Dispose();
}
