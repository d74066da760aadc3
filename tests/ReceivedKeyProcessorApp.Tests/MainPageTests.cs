using System.Text;
using Microsoft.Extensions.DependencyInjection;
using ReceivedKeyProcessorApp.Application.Contracts.Services;
using ReceivedKeyProcessorApp.Application.Services;
using ReceivedKeyProcessorApp.Contracts.Services;
using ReceivedKeyProcessorApp.Infrastructure.Data;
using ReceivedKeyProcessorApp.Services;
using ReceivedKeyProcessorApp.ViewModels;
using Xunit;

namespace ReceivedKeyProcessorApp.Tests;

/// <summary>The main page's jobs: key XML, 8727 files and SGMP folders into the database.</summary>
public sealed class MainPageTests : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory("rkpa-main-").FullName;
    /// <summary>
    /// The variable is process-wide, so its previous value is kept and restored in Dispose.
    /// </summary>
    private readonly string? _oldConfigHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");

    /// <summary>
    /// Settings saved through XDG_CONFIG_HOME land in the temp folder, not in the user's
    /// configuration.
    /// </summary>
    public MainPageTests() => Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _folder);

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _oldConfigHome);
        Directory.Delete(_folder, true);
    }

    /// <summary>MainViewModel built by DI from the services App.ConfigureServices registers for it.</summary>
    private static MainViewModel NewMainViewModel() => new ServiceCollection()
        .AddSingleton<Core.Contracts.Services.IProtocolService, Core.Services.ProtocolService>()
        .AddSingleton<Core.Contracts.Services.ITaskService, Core.Services.TaskService>()
        .AddSingleton<Core.Contracts.Services.IBaudRateService, Core.Services.BaudRateService>()
        .AddSingleton<IFileService, FileService>()
        .AddSingleton<IEKMS2Service, EKMS2Service>()
        .AddSingleton<I8727ParsingService, Parsing8727Service>()
        .AddSingleton<IHardwareLockService, HardwareLockService>()
        .AddSingleton<ICommsActivityService, CommsActivityService>()
        .AddSingleton<IMainOutputLogService, MainOutputLogService>()
        .AddSingleton<IThemeService, ThemeService>()
        .AddSingleton<ISettingsService, SettingsService>()
        .AddTransient<MainViewModel>()
        .BuildServiceProvider().GetRequiredService<MainViewModel>();

    [Fact]
    public void AStoredDs102ChoiceSurvivesAStartOnTheMainPage()
    {
        var service = new SettingsService(new ThemeService());
        var settings = service.LoadSettings();
        settings.DefaultProtocol = "DS-102";
        service.SaveSettings(settings);

        // Only constructed, because creating the page must not replace the stored default
        // protocol.
        NewMainViewModel();

        Assert.Equal("DS-102", new SettingsService(new ThemeService()).LoadSettings().DefaultProtocol);
    }

    [Fact]
    public void ChoosingTheOutputFolderAfterTheFileEnablesFileRead()
    {
        var page = NewMainViewModel();
        string file = Path.Combine(_folder, "FILL1.8727");
        File.WriteAllBytes(file, new byte[] { 0x01, 0xB0, 0x00, 0x01, 1 });
        // A folder that does not exist keeps file read disabled even when a file is chosen.
        page.FileOutput = Path.Combine(_folder, "not chosen");
        page.FilePath8727 = file;
        page.FilePath8727Short = "FILL1.8727";
        Assert.False(page.ExecuteFileReadCommand.CanExecute(null));
        int raised = 0;
        // Subscribed after the setup, so only changes caused by setting FileOutput are counted.
        page.ExecuteFileReadCommand.CanExecuteChanged += (_, _) => raised++;

        page.FileOutput = _folder;

        Assert.True(page.ExecuteFileReadCommand.CanExecute(null));
        Assert.NotEqual(0, raised);
    }

    /// <summary>
    /// keyType is the only variable: 6 is accepted by the database and 999 is refused.
    /// </summary>
    private static string Tier3Xml(int keyType) => $"""
        <?xml version="1.0" encoding="utf-8"?>
        <Tier3Payload version="1.0" timestamp="2026-03-01T08:00:00" origin="TIER3" destination="RKPA">
          <Key IssueDate="2026-03-01">
            <ShortTitle MaterialType="2" NationalShortTitle="USKAT 1234">
              <KMID UID="7" KMID="0A0B0C" OperationalClass="1" ALC="1" KeyUse="0" KeyPurpose="A" />
              <Edition Edition="AB" ALC="1" Classification="1" NATOOwnership="0" KeyUse="0" SupersessionUnits="" CryptoUnits="">
                <Segment Number="1" KeyType="{keyType}" KeyStatus="0" EncryptedKey="AAEC" EncryptedKeySize="3" />
                <Segment Number="2" KeyType="{keyType}" KeyStatus="0" EncryptedKey="AwQF" EncryptedKeySize="3" />
              </Edition>
            </ShortTitle>
          </Key>
        </Tier3Payload>
        """;

    [Fact]
    public void Tier3KeyXmlImportsAsShortTitleEditionAndSegmentsOnlyOnce()
    {
        using var db = new TestDatabase();
        string file = Path.Combine(db.Folder, "keys.xml");
        File.WriteAllText(file, Tier3Xml(6));

        Assert.Contains("successfully", SerializeService.InsertXmlIntoDatabase(file));
        // A second import of the same file must add no further short title, edition or segments,
        // or the Single checks below fail.
        SerializeService.InsertXmlIntoDatabase(file);

        var shortTitle = Assert.Single(SerializeService.RetrieveShortTitlesFromDatabase(), s => s.NationalShortTitle == "USKAT 1234");
        var edition = Assert.Single(SerializeService.RetrieveEditionsFromDatabase(), e => e.ShortTitleId == shortTitle.ShortTitleId);
        Assert.Equal("AB", edition.EditionName);
        Assert.Equal(new[] { "AAEC", "AwQF" }, SerializeService.RetrieveSelectSegmentsFromDatabase(edition.EditionId).Select(s => s.EncryptedKey));
        using var context = new KeyContext();
        Assert.Equal("0A0B0C", context.KMIDs.Single(k => k.ShortTitleId == shortTitle.ShortTitleId).KMIDValue);
    }

    [Fact]
    public void KeyXmlThatTheDatabaseRefusesIsReportedAsFailed()
    {
        using var db = new TestDatabase();
        string file = Path.Combine(db.Folder, "keys.xml");
        File.WriteAllText(file, Tier3Xml(999));

        // The refusal surfaces as an exception and leaves no part of the short title behind.
        Assert.Throws<InvalidOperationException>(() => SerializeService.InsertXmlIntoDatabase(file));
        Assert.DoesNotContain(SerializeService.RetrieveShortTitlesFromDatabase(), s => s.NationalShortTitle == "USKAT 1234");
    }

    [Fact]
    public async Task File8727IsReadThroughEkms2AndImported()
    {
        using var db = new TestDatabase();
        string file = Path.Combine(db.Folder, "FILL1.8727");
        // Two FDUs with data 1,2,3 and 4,5. Each becomes one segment, numbered in file order, with
        // its bytes stored as base64.
        File.WriteAllBytes(file, new byte[] { 0x01, 0xB0, 0x00, 0x03, 1, 2, 3, 0x02, 0xB0, 0x00, 0x02, 4, 5 });
        var parsing = new Parsing8727Service(new FileService(), new EKMS2Service());

        Assert.True(await parsing.Parse8727FileAsync(file));
        Assert.True(await parsing.ImportToDatabaseAsync(file));

        // The short title is taken from the file name without its extension.
        var shortTitle = Assert.Single(SerializeService.RetrieveShortTitlesFromDatabase(), s => s.NationalShortTitle == "FILL1");
        Assert.Equal(new[] { "AQID", "BAU=" }, shortTitle.Edition.Single().Segment.OrderBy(s => s.Number).Select(s => s.EncryptedKey));
    }

    [Fact]
    public void SgmpFolderParsesImportsAndExportsBackToTheSameRecords()
    {
        using var db = new TestDatabase();
        string folder = Directory.CreateDirectory(Path.Combine(db.Folder, "sgmp", "AKZD")).FullName;
        // Fixed-width ident fields. IDENT.DAT holds these records, then their checksum, then CRLF.
        byte[] records = Encoding.ASCII.GetBytes("SHORT TITLE:      " + "AKZD P00100015".PadRight(25) + "\r\nEDITION:          A     \r\n"
                                                 + "CLASSIFICATION:   " + "UNCLASSIFIED//FOUO".PadRight(40) + "\r\n");
        byte[] ident = [.. records, .. SgmpImportService.ComputeIdentChecksum(records), 0x0D, 0x0A];
        byte[] keys = [.. SgmpRecord("M1", 1), .. SgmpRecord("M2", 2), .. SgmpRecord("M3", 3)];
        File.WriteAllBytes(Path.Combine(folder, "IDENT.DAT"), ident);
        File.WriteAllBytes(Path.Combine(folder, "SGMP00015.DAT"), keys);

        var parsed = Assert.Single(SgmpImportService.ParseFolderTree(Path.Combine(db.Folder, "sgmp")));
        Assert.True(parsed.IsValid, string.Join(" ", parsed.Errors));
        SgmpImportService.ImportToDatabase(parsed);

        var shortTitle = Assert.Single(SerializeService.RetrieveShortTitlesFromDatabase(), s => s.NationalShortTitle == "AKZD P00100015");
        var edition = Assert.Single(shortTitle.Edition);
        string output = Path.Combine(db.Folder, "out");
        // An empty string means the export succeeded, and both files must come back byte for byte.
        Assert.Equal("", SgmpImportService.ExportSegmentsToFolder(output, shortTitle.NationalShortTitle, edition.EditionName, "UNCLASSIFIED",
            SerializeService.RetrieveSelectSegmentsFromDatabase(edition.EditionId)));
        Assert.Equal(ident, File.ReadAllBytes(Path.Combine(output, "IDENT.DAT")));
        Assert.Equal(keys, File.ReadAllBytes(Path.Combine(output, "SGMP00015.DAT")));
    }

    /// <summary>A monthly record: label, nine key packets in ICD order, two signatures, checksum.</summary>
    private static byte[] SgmpRecord(string month, byte fill)
    {
        // 458 bytes: a 14-byte label, eleven 40-byte packets from offset 14 (14 + 11 × 40 = 454),
        // and a 4-byte checksum at 454.
        var record = new byte[458];
        Encoding.ASCII.GetBytes($"SGMP 00015 {month} ").CopyTo(record, 0);
        int[] typeCodes = { 32, 51, 36, 42, 41, 33, 34, 33, 34, 61, 61 };
        for (int i = 0; i < typeCodes.Length; i++)
        {
            // Byte 4 of each packet holds the type code shifted left two bits. Bytes 5–39 are
            // filled with fill + i so no two packets are alike.
            record[14 + i * 40 + 4] = (byte)(typeCodes[i] << 2);
            record.AsSpan(14 + i * 40 + 5, 35).Fill((byte)(fill + i));
        }
        // The checksum covers bytes 0–453, so it is computed after every packet is written.
        SgmpImportService.ComputeRecordChecksum(record, 454).CopyTo(record, 454);
        return record;
    }

    [Fact]
    public void HardwareLockRefusesASecondOwnerUntilReleased()
    {
        var hardwareLock = new HardwareLockService();

        Assert.True(hardwareLock.TryAcquireLock("Receive Keys (MainPage)"));
        Assert.False(hardwareLock.TryAcquireLock("ECU Manager"));
        // A release by a non-owner leaves the lock with its owner.
        hardwareLock.ReleaseLock("ECU Manager");
        Assert.Equal("Receive Keys (MainPage)", hardwareLock.GetCurrentLockOwner());

        hardwareLock.ReleaseLock("Receive Keys (MainPage)");
        Assert.False(hardwareLock.IsLocked());
        Assert.True(hardwareLock.TryAcquireLock("ECU Manager"));
    }
}
