using System.Diagnostics;
using log4net;
using ReceivedKeyProcessorApp.Application.Contracts.Services;

namespace ReceivedKeyProcessorApp.Application.Services;

/// <summary>
/// Starts EKMS2.exe from the application folder, as MainViewModel does, with the same argument
/// names that MainViewModel.BuildArgumentList writes.
/// </summary>
public class EKMS2Service : IEKMS2Service
{
    private static readonly ILog log = LogManager.GetLogger("EKMS2Service");

    public async Task<string?> ConvertBinaryToXmlAsync(string filePath8727)
    {
        // Each run writes its own file name, so two conversions never share one XML.
        string outputFolder = Path.Combine(Path.GetTempPath(), "RKPA_Temp");
        string xmlName = $"~keys_{Guid.NewGuid():N}.xml";
        // Does nothing when the folder already exists, so every run can share it.
        Directory.CreateDirectory(outputFolder);

        using var process = new Process
        {
            StartInfo =
            {
                FileName = Path.Combine(AppContext.BaseDirectory, "EKMS2.exe"),
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardError = true
            }
        };
        // ArgumentList quotes each entry on its own, so a path with spaces reaches EKMS2 as a
        // single argument.
        foreach (string argument in new[] { "-tasks", "readfdusfromfile", "-files.input8727file", filePath8727,
                     "-files.outputtier3xml", xmlName, "-files.outputpath", outputFolder })
        {
            process.StartInfo.ArgumentList.Add(argument);
        }

        // Throws when EKMS2.exe is not in the application folder. Nothing here catches that.
        process.Start();
        // Stderr is read to the end before waiting for exit. Waiting first could block EKMS2 on a
        // full stderr pipe and stall both sides.
        string errors = await process.StandardError.ReadToEndAsync();
        await process.WaitForExitAsync();

        string xmlPath = Path.Combine(outputFolder, xmlName);
        // A zero exit code alone is not accepted; the XML file must also exist.
        if (process.ExitCode != 0 || !File.Exists(xmlPath))
        {
            log.ErrorFormat("EKMS2 read of {0} failed (exit code {1}): {2}", filePath8727, process.ExitCode, errors);
            return null;
        }
        // The XML stays in the temp folder until a caller removes it, for example with
        // ZeroizeFileAsync.
        return xmlPath;
    }

    /// <summary>
    /// The overwrite runs on a thread-pool thread, so a UI caller is not blocked. Exceptions
    /// surface when the task is awaited.
    /// </summary>
    public Task ZeroizeFileAsync(string filePath) => Task.Run(() => new ReceivedKeyProcessorApp.Models.Zeroize().ZeroizeFile(filePath));
}
