/*
 * Backs a mission-plan screen by loading short titles, editions and saved mission plans from the
 * database, plus profile, key and encryption lists from injected services, into bound collections
 * and observable properties. The constructor runs in a fixed order: it stores the services, builds
 * the CVLL tags, loads the database lists, creates the edition collections, fills the key-type
 * filtered collections, sets encryption, creates the first mission group, calls
 * InitializeNewMission, and then loads profiles and keys. The mission groups receive this
 * instance, so they share its state. LogDebug appends diagnostic lines to a file independently of
 * the rest.
 */
#nullable enable
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Win32;
using NullFX.CRC;
using ReceivedKeyProcessorApp.Core.Contracts;
using ReceivedKeyProcessorApp.Core.Contracts.Services;
using ReceivedKeyProcessorApp.ViewModels;
using ReceivedKeyProcessorApp.Domain.Models;
using ReceivedKeyProcessorApp.Core.Models;
using ReceivedKeyProcessorApp.Contracts.Services;
using ReceivedKeyProcessorApp.Helpers;
using ReceivedKeyProcessorApp.Models;
using ReceivedKeyProcessorApp.Services;

namespace ReceivedKeyProcessorApp.ViewModels;

public partial class MissionPlanViewModel : ObservableObject
{
    private readonly INEWProfileService _nEWProfileService;

    /// <summary>
    /// The toolkit generates the bound NEWProfile property from this field, and the constructor's
    /// assignment to NEWProfile raises change notification.
    /// </summary>
    [ObservableProperty] private ObservableCollection<INEWProfile> _nEWProfile;

    /// <summary>
    /// Starts as the first profile, or as null when the service returns none.
    /// </summary>
    [ObservableProperty] private INEWProfile? _equipmentProfile;

    /// <summary>
    /// Per-group MKEK load continuers — maps each MissionGroupViewModel to its own TaskCompletionSource
    /// so that concurrent individual Send clicks never cross-contaminate each other's MKEK load state.
    /// </summary>
    private ConcurrentDictionary<MissionGroupViewModel, TaskCompletionSource<bool>> _mkekLoadContinuers;

    /// <summary>
    /// Supplies, through GetZALROZAKey, the list behind ZALROZAKey and SelectedZALROZAKey.
    /// </summary>
    private readonly IL3HKeyService _zalroZaKeyService;

    [ObservableProperty] private ObservableCollection<IL3HKey> _zALROZAKey;

    [ObservableProperty] private IL3HKey _selectedZALROZAKey;

    private readonly IRTXKeyService _rTXKeyService;

    [ObservableProperty] private ObservableCollection<IRTXKey> _rTXKey;

    [ObservableProperty] private IRTXKey _selectedRTXKey;

    private readonly IEncryptionService _encryptService;

    [ObservableProperty] private ObservableCollection<IEncryption> _encryption;

    /// <summary>
    /// Starts as the first entry of Encryption, so the encryption service must return at least one
    /// item or the constructor throws.
    /// </summary>
    [ObservableProperty] private IEncryption _encryptionType;

    /// <summary>
    /// Public fields rather than observable properties, so reassigning them raises no change
    /// notice; both are loaded before PopulateKeyTypeFilteredCollections runs.
    /// </summary>
    public List<ShortTitle> shortTitles;

    public List<Edition> editions;

    /// <summary>
    /// The constructor leaves this collection empty.
    /// </summary>
    public ObservableCollection<MissionPlan> MissionPlanIds { get; set; } = new();

    /// <summary>
    /// The constructor replaces this initializer with a fresh collection and attaches
    /// CollectionChanged to that instance, so the initial object is discarded.
    /// </summary>
    public ObservableCollection<MissionGroupViewModel> MissionGroups { get; set; } = new();

    [ObservableProperty] private MissionPlan? _selectedMissionPlan;

    public ObservableCollection<MissionPlan> MissionPlanNames { get; set; }


    /// <summary>
    /// These four are created empty in the constructor before PopulateKeyTypeFilteredCollections is
    /// called, so they are non-null when it runs.
    /// </summary>
    public ObservableCollection<Edition> BTEKStartEditions { get; set; }
    public ObservableCollection<Edition> BTEKEndEditions { get; set; }
    public ObservableCollection<Edition> WKEKEditions { get; set; }
    public ObservableCollection<Edition> KS0Editions { get; set; }

    public ObservableCollection<string> CVLLTags { get; set; }

    private readonly ISettingsService _settingsService;

    public ISettingsService SettingsService => _settingsService;

    public ObservableCollection<ShortTitle> BTEKShortTitles { get; set; } = new();
    public ObservableCollection<ShortTitle> WKEKShortTitles { get; set; } = new();
    public ObservableCollection<ShortTitle> KS0ShortTitles { get; set; } = new();

    // Key-type specific ShortTitle collections
    public ObservableCollection<ShortTitle> MKEKShortTitles { get; set; } = new();
    public ObservableCollection<ShortTitle> EFEKShortTitles { get; set; } = new();
    public ObservableCollection<ShortTitle> GPSShortTitles { get; set; } = new();

    [ObservableProperty]
    private string? _missionName = string.Empty;

    [ObservableProperty]
    private string? _description = string.Empty;

    public ObservableCollection<Edition> MKEKEditions { get; set; } = new();
    public ObservableCollection<Edition> EFEKEditions { get; set; } = new();
    public ObservableCollection<Edition> GPSEditions { get; set; } = new();

    public ObservableCollection<Segment> Segment { get; set; } = new();

    /// <summary>
    /// A plain public field, so replacing it notifies no bindings.
    /// </summary>
    public MissionPlan MissionPlanner = new();

    private readonly MIDSJTRSTagGenerationService _midsJtrsTagGenerationService;
    private readonly MIDS_JTRS_TagDecoder _tagDecoder;
    private readonly PlaceholderResolutionService _placeholderService;
    public MIDSJTRSTag MidsJtrsTag = new();

    [ObservableProperty] private int _editionMonth;
    [ObservableProperty] private string? _startDate = "";
    [ObservableProperty] private string? _endDate = "";
    [ObservableProperty] private string? _missionStartDate = "";
    [ObservableProperty] private string? _missionEndDate = "";
    [ObservableProperty] private string? _exportStatus = "";
    /// <summary>
    /// Sized to 256 entries, one per byte value as in a byte-indexed CRC-32 lookup table; the
    /// constructor leaves every entry zero.
    /// </summary>
    [ObservableProperty] private int[] _crc32Table;
    [ObservableProperty] private bool _isBusy;
    /// <summary>
    /// The constructor sets this explicitly to false.
    /// </summary>
    [ObservableProperty] private bool _executeEnabled;
    [ObservableProperty] private bool _hasBlockingDuplicateWarning;
    [ObservableProperty] private string _duplicateIdentitySummary = string.Empty;
    [ObservableProperty] private string _fileOutput;
    [ObservableProperty] private bool _prependFDUHeader;
    [ObservableProperty] private bool _useIssueFDU;

    // Visibility properties
    [ObservableProperty] private bool _l3HRTXVisible;
    [ObservableProperty] private bool _zalroZaVisible;
    [ObservableProperty] private bool _rTXVisible;
    [ObservableProperty] private bool _kS0Visible;
    [ObservableProperty] private bool _dailySetVisible;

    // Keys Manifest for round-trip editing
    private KeysManifest _exportKeysManifest = new KeysManifest();

    private const string DS101_WAKEUP_SECONDS = "5";

    /// <summary>
    /// Diagnostic logging method that bypasses ILogger<T> and writes directly to file.
    /// </summary>
    private static void LogDebug(string message, Exception? ex = null)
    {
        // The whole body sits inside the try, so a failed timestamp, format or file write is
        // swallowed and the caller continues.
        try
        {
            // Local time with millisecond resolution lets entries written close together still be
            // ordered.
            var timestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
            var logEntry = $"[{timestamp}] {message}";
            if (ex != null)
            {
                // Only the outermost exception's type name and message are recorded; inner
                // exceptions are not walked.
                logEntry += $" | Exception: {ex.GetType().Name}: {ex.Message}";
                if (!string.IsNullOrEmpty(ex.StackTrace))
                {
                    logEntry += $" | StackTrace: {ex.StackTrace}";
                }
            }
            // AppendAllText creates the file when it is missing and appends one line per call.
            File.AppendAllText(_debugLogFilePath, logEntry + Environment.NewLine);
        }
        catch
        {
            // Silent fallback - diagnostic logging should never crash the app
        }
    }

    public MissionPlanViewModel(
        INEWProfileService nEWProfileService,
        IL3HKeyService zalroZaKeyService,
        IRTXKeyService rTXKeyService,
        IEncryptionService encryptionService,
        ISettingsService settingsService,
        MIDSJTRSTagGenerationService midsJtrsTagGenerationService,
        MIDS_JTRS_TagDecoder tagDecoder,
        PlaceholderResolutionService placeholderService)
    {
        _nEWProfileService = nEWProfileService;
        _zalroZaKeyService = zalroZaKeyService;
        _rTXKeyService = rTXKeyService;
        _encryptService = encryptionService;
        _settingsService = settingsService;
        _midsJtrsTagGenerationService = midsJtrsTagGenerationService;
        _tagDecoder = tagDecoder;
        _placeholderService = placeholderService;

        CVLLTags = new ObservableCollection<string>();
        // CVLLTags is created on the line above, so it is non-null when CVLLDropdown runs.
        CVLLDropdown();

        shortTitles = SerializeService.RetrieveShortTitlesFromDatabase();
        editions = SerializeService.RetrieveEditionsFromDatabase();
        List<MissionPlan> missionPlanNames = SerializeService.RetrieveMissionsFromDatabase();

        // Copies the database list into a new collection, so later changes to the returned list
        // don't reach the bound collection.
        MissionPlanNames = new ObservableCollection<MissionPlan>(missionPlanNames);

        BTEKStartEditions = new ObservableCollection<Edition>();
        BTEKEndEditions = new ObservableCollection<Edition>();
        WKEKEditions = new ObservableCollection<Edition>();
        KS0Editions = new ObservableCollection<Edition>();

        // Must follow the database loads and the creation of the four edition collections, because
        // both are assigned before this point.
        PopulateKeyTypeFilteredCollections();

        List<IEncryption> encryption = _encryptService.GetEncryption();
        Encryption = new ObservableCollection<IEncryption>(encryption);
        EncryptionType = Encryption.First();

        ExecuteEnabled = false;

        // Initialize Mission Groups
        MissionGroups = new ObservableCollection<MissionGroupViewModel>();
        // The handler is attached before group 1 is added, so that first Add also reaches
        // MissionGroups_CollectionChanged.
        MissionGroups.CollectionChanged += MissionGroups_CollectionChanged;

        // Create the first mission group by default
        var firstGroup = new MissionGroupViewModel(this);
        // Group numbering starts at 1, and the header text repeats that number.
        firstGroup.GroupNumber = 1;
        firstGroup.HeaderText = "Mission Group 1";
        MissionGroups.Add(firstGroup);

        // Runs after the first group exists but before the profile and key lists are loaded, so
        // EquipmentProfile, SelectedZALROZAKey and SelectedRTXKey are still unset while it
        // executes.
        InitializeNewMission();

        List<INEWProfile> profiles = _nEWProfileService.GetProfiles();

        NEWProfile = new ObservableCollection<INEWProfile>(profiles);

        // The Any check picks between the first profile and an explicit null. For example, two
        // profiles select the first one, and zero profiles leave EquipmentProfile null without
        // throwing.
        if (NEWProfile.Any())
        {
            EquipmentProfile = NEWProfile.FirstOrDefault();
        }
        else
        {
            EquipmentProfile = null; // No equipment profiles exist, so we're starting a new one.
        }

        List<IL3HKey> zalroza = _zalroZaKeyService.GetZALROZAKey();

        ZALROZAKey = new ObservableCollection<IL3HKey>(zalroza);

        // First() throws when no ZALROZA keys are stored, so this line requires at least one entry.
        // Equipment profiles instead allow an empty list.
        SelectedZALROZAKey = ZALROZAKey.First();

        List<IRTXKey> rtx = _rTXKeyService.GetRTXKey();

        RTXKey = new ObservableCollection<IRTXKey>(rtx);

        // Same rule as the ZALROZA keys: an empty RTX key list makes the constructor throw here.
        SelectedRTXKey = RTXKey.First();

        // DailySetVisible is the only visibility flag the constructor sets to true; the other
        // flags keep their default of false.
        DailySetVisible = true;

        Crc32Table = new int[256];

        // The output directory comes from configuration at construction time, and later
        // configuration changes do not update FileOutput.
        FileOutput = ConfigurationHelper.GetMissionPlanOutputDirectory();
    }
}
