namespace ReceivedKeyProcessorApp.Models;

/// <summary>
/// Overwrites a file (or every file of a folder) with zeros, then deletes it. Each path raises
/// ZeroizeDoneEvent, or ZeroizeErrorEvent on failure; without an error handler the failure is
/// thrown to the caller. A path that does not exist is left alone.
/// </summary>
public class Zeroize
{
    public event ZeroizeDoneEventHandler? ZeroizeDoneEvent;
    public event ZeroizeErrorEventHandler? ZeroizeErrorEvent;

    public void ZeroizeFile(string path)
    {
        try
        {
            if (Directory.Exists(path))
            {
                foreach (var file in Directory.GetFiles(path, "*", SearchOption.AllDirectories))
                    Overwrite(file);
                Directory.Delete(path, true);
            }
            else if (File.Exists(path))
            {
                Overwrite(path);
                File.Delete(path);
            }
            else
            {
                return;
            }
            ZeroizeDoneEvent?.Invoke(new ZeroizeDoneEventArgs(path));
        }
        catch (Exception ex) when (ZeroizeErrorEvent != null)
        {
            ZeroizeErrorEvent.Invoke(new ZeroizeErrorEventArgs(path, ex));
        }
    }

    private static void Overwrite(string file)
    {
        File.SetAttributes(file, FileAttributes.Normal);
        using var stream = new FileStream(file, FileMode.Open, FileAccess.Write, FileShare.None);
        var zeros = new byte[64 * 1024];
        for (long left = stream.Length; left > 0; left -= zeros.Length)
            stream.Write(zeros, 0, (int)Math.Min(zeros.Length, left));
        stream.Flush(true);
    }
}

public class ZeroizeDoneEventArgs(string file) : EventArgs
{
    public string File { get; } = file;
}

public class ZeroizeErrorEventArgs(string file, Exception zeroizeError) : EventArgs
{
    public string File { get; } = file;
    public Exception ZeroizeError { get; } = zeroizeError;
}
