using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using ReceivedKeyProcessorApp.Domain.Models;
using ReceivedKeyProcessorApp.Models;
using ReceivedKeyProcessorApp.Services;

namespace ReceivedKeyProcessorApp.ViewModels;

/// <summary>
/// Fill Key to ECU dialog: builds the 8727 fill content of the selected segment, which the dialog
/// saves to a file or sends to the SKL through load.exe.
/// </summary>
public partial class FillKeyToEcuViewModel : ObservableObject
{
    private readonly FDUExportService _fduExportService;
    private readonly LoadExeService _loadExeService;

    [ObservableProperty]
    private ShortTitle? _selectedShortTitle;

    [ObservableProperty]
    private Edition? _selectedEdition;

    [ObservableProperty]
    private Segment? _selectedSegment;

    /// <summary>The fill content built by InitializeAsync; null until a segment was processed.</summary>
    [ObservableProperty]
    private byte[]? _generatedBytes;

    public ObservableCollection<string> DebugOutput { get; } = new();

    public FillKeyToEcuViewModel(FDUExportService fduExportService, LoadExeService loadExeService)
    {
        _fduExportService = fduExportService;
        _loadExeService = loadExeService;
    }

    public void AddDebugOutput(string line) => DebugOutput.Add($"[{DateTime.Now:HH:mm:ss}] {line}");

    /// <summary>Builds the fill content of the selected segment and reports what it holds.</summary>
    public Task InitializeAsync()
    {
        GeneratedBytes = null;
        var segment = SelectedSegment;
        if (segment == null)
        {
            AddDebugOutput("No segment selected.");
            return Task.CompletedTask;
        }

        // The 8727 header names the short title and edition through the segment's navigations.
        segment.Edition ??= SelectedEdition!;
        if (segment.Edition != null)
            segment.Edition.ShortTitle ??= SelectedShortTitle!;

        AddDebugOutput($"Short title: {SelectedShortTitle?.NationalShortTitle}  Edition: {SelectedEdition?.EditionName}  Segment: {segment.Number} (UID {segment.UID})");
        AddDebugOutput($"Key material: {ExtractKeyMaterialBytesPublic(segment.EncryptedKey).Length} bytes");
        try
        {
            GeneratedBytes = _fduExportService.Generate8727Content(new List<Segment> { segment }, true);
            AddDebugOutput($"Fill content: {GeneratedBytes.Length} bytes");
        }
        catch (Exception ex)
        {
            AddDebugOutput($"Error building the fill content: {ex.Message}");
        }
        return Task.CompletedTask;
    }

    /// <summary>
    /// Sends the fill content through load.exe over RS-232, as the ECU Manager's Send to SKL does.
    /// The temporary file is zeroized afterwards.
    /// </summary>
    public async Task<(bool Success, string Error)> SendToSklAsync(IProgress<string> progress, CancellationToken cancellationToken)
    {
        if (GeneratedBytes == null || GeneratedBytes.Length == 0)
            return (false, "No fill content to send.");

        var tempFile = Path.Combine(Path.GetTempPath(),
            $"{SelectedShortTitle?.NationalShortTitle?.Replace(" ", "_") ?? "SKL"}_{DateTime.Now:yyyyMMdd_HHmmss}.8727.bin");
        try
        {
            await File.WriteAllBytesAsync(tempFile, GeneratedBytes, cancellationToken);
            var parameters = new LoadExeParameters
            {
                FilePath = tempFile,
                UseRS232 = true,
                BaudRate = 9600,
                PrependFdu = false,
                LineTerminationEnabled = false,
                DebugPrint = true,
                ActivityDescription = "Send to SKL"
            };
            var result = await _loadExeService.ExecuteAsync(parameters, progress, cancellationToken);
            AddDebugOutput(result.Success ? "Send completed." : $"Send failed (exit {result.ExitCode}).");
            return (result.Success, result.Error ?? string.Empty);
        }
        finally
        {
            if (File.Exists(tempFile))
            {
                try { new Zeroize().ZeroizeFile(tempFile); } catch { try { File.Delete(tempFile); } catch { } }
            }
        }
    }

    /// <summary>
    /// The key material of a stored segment key: the Base64 value decoded, and of a 96-byte value
    /// only the 48 bytes at offset 32. Empty or invalid input gives an empty array.
    /// </summary>
    public static byte[] ExtractKeyMaterialBytesPublic(string? encryptedKey)
    {
        if (string.IsNullOrEmpty(encryptedKey))
            return Array.Empty<byte>();
        try
        {
            var keyBytes = Convert.FromBase64String(encryptedKey);
            return keyBytes.Length == 96 ? keyBytes.Skip(32).Take(48).ToArray() : keyBytes;
        }
        catch (FormatException)
        {
            return Array.Empty<byte>();
        }
    }
}
