/*
 * Drives the SOI manager screen. It keeps an editable SOI edition: the header, signals, suffixes,
 * expanders, nets, groups and a per-time-period net grid. It also holds the TSK, frequency
 * resource, hopset, EP share group, SINCGARS loadset and MWOD panels, each as observable
 * collections bound to the view. Commands move data between these collections and files or the
 * injected services, and commands that read or write files or the database catch exceptions and
 * report them through StatusText. The edition round-trips through BuildEditionData and
 * LoadFromData, while the TP grid is derived from Nets, Suffixes and Expanders and is rebuilt
 * whenever they or the TP range change. Generated hopset cell data sits in a name-keyed dictionary
 * beside the visible rows, and loadset exports rebuild net definitions from the rows each time,
 * resolving TSKs and cell sets through the database and EP share groups.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Win32;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ReceivedKeyProcessorApp.Services.Soi;

namespace ReceivedKeyProcessorApp.ViewModels
{
    /// <summary>
    /// ViewModel for the local SOI editor. Edits a working
    /// <see cref="SoiEditionData"/> held in an editor grid and round-trips it
    /// through both the compressed .SOI file and the .ct3 stream.
    /// </summary>
    public partial class SoiManagerViewModel : ObservableObject
    {
        // ------------------------------------------------------------------
        // Header (edition / TP / classification / file)
        // ------------------------------------------------------------------
        [ObservableProperty] private string _edition = "AA";
        /// <summary>
        /// TpStart and TpEnd bound the time periods offered in TimePeriodOptions; changing either
        /// one rebuilds the options and the TP grid through the partial change hooks further down.
        /// </summary>
        [ObservableProperty] private int _tpStart = 1;
        [ObservableProperty] private int _tpEnd = 1;
        /// <summary>
        /// Holds a display name, not a code; BuildEditionData maps it back through
        /// ClassificationNames, and a name missing from that map yields code 0.
        /// </summary>
        [ObservableProperty] private string _classification = "Unclassified";
        [ObservableProperty] private SoiTpNetRow? _selectedTpRow;

        /// <summary>
        /// Empty means the edition has no file path yet, so SaveFile falls through to SaveFileAs;
        /// CT3 and raw image imports clear it, so the next save asks for a path.
        /// </summary>
        [ObservableProperty] private string _currentFilePath = string.Empty;
        /// <summary>
        /// Central channel for user feedback: commands write results, warnings and caught exception
        /// messages here instead of throwing to the view.
        /// </summary>
        [ObservableProperty] private string _statusText = "Ready.";

        /// <summary>
        /// Header classification codes as stored in SoiEditionData; OpenFile accepts only codes 1
        /// to 3 from a CT3 transfer, which matches these keys.
        /// </summary>
        private static readonly Dictionary<int, string> ClassificationNames = new()
        {
            { 1, "Unclassified" },
            { 2, "Secret" },
            { 3, "Top Secret" },
        };

        /// <summary>
        /// Classification ids sent with TSKs to the database; they number the levels differently
        /// from ClassificationNames (Secret is 3 here but 2 there), so the two maps must not be
        /// swapped.
        /// </summary>
        private static readonly Dictionary<string, int> TskClassificationIds = new()
        {
            { "Unclassified", 1 },
            { "Confidential", 2 },
            { "Secret", 3 },
            { "Top Secret", 4 },
        };

        // ------------------------------------------------------------------
        // Editor collections
        // ------------------------------------------------------------------
        public ObservableCollection<SoiTextRow> Suffixes { get; } = new();
        public ObservableCollection<SoiTextRow> Expanders { get; } = new();
        public ObservableCollection<SoiSignalRow> Signals { get; } = new();
        public ObservableCollection<SoiNetRow> Nets { get; } = new();
        public ObservableCollection<SoiGroupRow> Groups { get; } = new();
        /// <summary>
        /// Grid rows derived from Nets by RebuildTpGrid, one per net in the same order;
        /// BuildEditionData and NewEditionInternalFromData pair grid row n with net n purely by
        /// position.
        /// </summary>
        public ObservableCollection<SoiTpNetRow> TimePeriodRows { get; } = new();
        /// <summary>
        /// Holds all suffix rows first and then all expander rows; NewEditionInternalFromData
        /// relies on that order when it subtracts Suffixes.Count to index the expander ids.
        /// </summary>
        public ObservableCollection<SoiAssignmentRow> AssignmentRows { get; } = new();
        /// <summary>
        /// One text entry per TP from TpStart to TpEnd; the list is empty when TpEnd is below
        /// TpStart.
        /// </summary>
        public ObservableCollection<string> TimePeriodOptions { get; } = new();

        /// <summary>
        /// The TP that the grid's callsigns, frequencies, random callwords and assignment values
        /// belong to; only that TP's entry receives them on save and supplies them on load.
        /// </summary>
        [ObservableProperty] private string _selectedTimePeriodText = "1";

        public string[] ClassificationOptions => ClassificationNames.Values.ToArray();

        // ------------------------------------------------------------------
        // Lockouts & LST loadset tab
        // ------------------------------------------------------------------

        /// <summary>Loadset name written into the LST file and used for default file names.</summary>
        [ObservableProperty] private string _lstFilename = "LOADSET1";

        /// <summary>Comma separated key names (six) for the LST loadset.</summary>
        [ObservableProperty] private string _keynamesText = "TEK1, TEK2, TEK3, TEK4, TSK1, KEK1";

        /// <summary>SINCGARS nets bound into the LST loadset.</summary>
        public ObservableCollection<SincgarsNetRow> LoadsetNets { get; } = new();

        /// <summary>
        /// Passed to TskService.GenerateMany and used as the fallback short title; a blank value
        /// falls back to TSK in both places.
        /// </summary>
        [ObservableProperty] private string _tskBaseName = "TSK";
        [ObservableProperty] private int _tskCount = 1;
        public string[] TskKeyTypeOptions => new[] { "TSK", "ICOM TSK", "NON ICOM TSK" };
        /// <summary>
        /// Mapped to a key type id by ParseTskKeyTypeId; any text other than the two ICOM options
        /// maps to the plain TSK id.
        /// </summary>
        [ObservableProperty] private string _tskKeyType = "TSK";

        /// <summary>Short title (name / nomenclature) the generated TSKs are stored under.</summary>
        [ObservableProperty] private string _tskShortTitleName = string.Empty;

        /// <summary>Frequency resources (channel plans) available to the hopset generator.</summary>
        public ObservableCollection<FrequencyResourceRow> FrequencyResources { get; } = new();

        /// <summary>Hopset definitions generated or loaded from the database.</summary>
        public ObservableCollection<HopsetRow> Hopsets { get; } = new();

        [ObservableProperty] private FrequencyResourceRow? _selectedFrequencyResource;
        /// <summary>
        /// Matched by trimmed, case-sensitive name against FrequencyResources when a hopset is
        /// generated.
        /// </summary>
        [ObservableProperty] private string _hopsetResourceName = string.Empty;
        [ObservableProperty] private string _hopsetTarget = "Net Def";
        /// <summary>
        /// Read through ParseInt, so non-numeric text becomes net id 0.
        /// </summary>
        [ObservableProperty] private string _hopsetNetId = "0";
        public string[] HopsetTargetOptions => new[]
        {
            "Net Def", "Net Def+L7", "Net Def+L7+L8", "Common"
        };

        /// <summary>EP share groups available to SINCGARS loadset nets.</summary>
        public ObservableCollection<EpShareGroupRow> EpGroups { get; } = new();

        /// <summary>
        /// Generated or unpacked cell data for each hopset row, keyed by row name; a row without an
        /// entry cannot be saved, so generating, loading and removing hopsets keep this dictionary
        /// in step with Hopsets.
        /// </summary>
        private readonly Dictionary<string, HopsetGenerationResult> _pendingHopsets = new();

        [ObservableProperty] private HopsetRow? _selectedHopset;

        // ------------------------------------------------------------------
        // TSK generation & database
        // ------------------------------------------------------------------

        /// <summary>Crypto period options for generated TSKs.</summary>
        public string[] TskCryptoPeriodOptions => CryptoPeriodMath.PeriodOptions;

        /// <summary>TSK classification levels (Unclassified / Confidential / Secret / Top Secret).</summary>
        public string[] TskClassificationOptions => TskClassificationIds
            .OrderBy(kvp => kvp.Value).Select(kvp => kvp.Key).ToArray();

        [ObservableProperty] private string _tskCryptoPeriod = "Indefinite";
        [ObservableProperty] private string _tskClassification = "Unclassified";
        /// <summary>User-chosen effective date from which the crypto-period expiration is computed.</summary>
        [ObservableProperty] private DateTime? _tskEffectiveDate;
        /// <summary>
        /// Display-only text refreshed by UpdateTskComputedExpiration; saving recomputes the
        /// expiration instead of reading this value.
        /// </summary>
        [ObservableProperty] private string _tskComputedExpiration = "Indefinite";

        /// <summary>
        /// Either input change recomputes the displayed expiration, including the changes made by
        /// LoadTskFromDatabaseAsync and the constructor.
        /// </summary>
        partial void OnTskCryptoPeriodChanged(string value) => UpdateTskComputedExpiration();
        partial void OnTskEffectiveDateChanged(DateTime? value) => UpdateTskComputedExpiration();

        private void UpdateTskComputedExpiration()
        {
            // With no effective date chosen, the default date computed from today is used, which
            // matches what SaveTskToDatabaseAsync stores; a null expiration is shown as
            // Indefinite.
            var exp = CryptoPeriodMath.ComputeExpiration(
                TskEffectiveDate ?? CryptoPeriodMath.ComputeDefaultEffectiveDate(DateTime.Today), TskCryptoPeriod);
            TskComputedExpiration = exp?.ToString("dd MMM yyyy") ?? "Indefinite";
        }

        public ObservableCollection<TskRow> TskRows { get; } = new();

        public ObservableCollection<MwodEntryRow> MwodRows { get; } = new();

        [RelayCommand]
        private void GenerateTsk()
        {
            try
            {
                // Generated rows replace the whole list and exist only in memory until
                // SaveTskToDatabaseAsync stores them.
                var records = _tskService.GenerateMany(string.IsNullOrWhiteSpace(TskBaseName) ? "TSK" : TskBaseName.Trim(), TskCount);
                TskRows.Clear();
                foreach (var record in records)
                    TskRows.Add(ToRow(record));
                StatusText = $"Generated {records.Count} TSK variable(s) - save them to the database to keep them.";
            }
            catch (Exception ex)
            {
                StatusText = "TSK generation failed: " + ex.Message;
            }
        }

        [RelayCommand]
        private async Task SaveTskToDatabaseAsync()
        {
            if (TskRows.Count == 0)
            {
                StatusText = "No generated TSKs to save - generate first.";
                return;
            }
            try
            {
                // Records are rebuilt from the rows' hex text, so an edited cell holding non-hex
                // text throws here and the catch reports it.
                var records = TskRows.Select(FromRow).ToList();
                // The short title falls back from the explicit name to the trimmed base name and
                // then to TSK.
                var shortTitle = string.IsNullOrWhiteSpace(TskShortTitleName)
                    ? (string.IsNullOrWhiteSpace(TskBaseName) ? "TSK" : TskBaseName.Trim())
                    : TskShortTitleName.Trim();
                // The edition name is the two-digit year followed by the two-digit month of the
                // current local time.
                var editionName = DateTime.Now.ToString("yyMM");
                var effective = TskEffectiveDate ?? CryptoPeriodMath.ComputeDefaultEffectiveDate(DateTime.Today);
                // A crypto period with no computed expiration is stored with the fixed indefinite
                // expiration date.
                var expiration = CryptoPeriodMath.ComputeExpiration(effective, TskCryptoPeriod) ?? CryptoPeriodMath.IndefiniteExpirationDate;
                var (cryptoDuration, cryptoUnits) = CryptoPeriodMath.GetEncoding(TskCryptoPeriod);
                // A classification name not found in the TSK map is stored as id 1.
                var classificationId = TskClassificationIds.TryGetValue(TskClassification, out var ci) ? ci : 1;
                var count = await _tskService.StoreInDatabaseAsync(
                    shortTitle,
                    editionName,
                    ParseTskKeyTypeId(),
                    records,
                    effective.ToString("dd MMM yyyy"),
                    expiration.ToString("dd MMM yyyy"),
                    classificationId,
                    cryptoDuration,
                    cryptoUnits);
                // Rows are flagged only after the store call returns, so a failed store leaves
                // every flag as it was.
                foreach (var row in TskRows)
                    row.InDatabase = true;
                StatusText = $"Stored {count} TSK segment(s) under short title '{shortTitle}', edition {editionName} " +
                             $"({TskCryptoPeriod}, {TskClassification}, effective {effective:dd MMM yyyy}).";
            }
            catch (Exception ex)
            {
                StatusText = "Saving TSKs failed: " + ex.Message;
            }
        }

        [RelayCommand]
        private async Task LoadTskFromDatabaseAsync()
        {
            try
            {
                var loaded = await _tskService.RetrieveFromDatabaseAsync();
                TskRows.Clear();
                // Only the TSK record of each entry is used; the metadata applied below comes from
                // the first entry alone.
                foreach (var (record, _, _, _, _, _, _, _) in loaded)
                {
                    var row = ToRow(record);
                    row.InDatabase = true;
                    TskRows.Add(row);
                }
                if (loaded.Count > 0)
                {
                    // Setting these properties fires their change hooks, so the computed
                    // expiration refreshes too; Item7 is matched against the TSK classification
                    // ids and Item5 is parsed as the effective date.
                    var meta = loaded[0];
                    // When no id matches, FirstOrDefault yields a default pair whose key is null,
                    // and the next line turns that into Unclassified.
                    var cls = TskClassificationIds.FirstOrDefault(kvp => kvp.Value == meta.Item7).Key;
                    TskClassification = string.IsNullOrEmpty(cls) ? "Unclassified" : cls;
                    TskCryptoPeriod = CryptoPeriodMath.PeriodFromEncoding(meta.EditionData.CryptoDuration, meta.EditionData.CryptoUnits);
                    // An unparsable effective date leaves the current date unchanged.
                    if (DateTime.TryParse(meta.Item5, out var eff)) TskEffectiveDate = eff;
                }
                StatusText = $"Loaded {loaded.Count} TSK segment(s) from the database.";
            }
            catch (Exception ex)
            {
                StatusText = "Loading TSKs failed: " + ex.Message;
            }
        }

        private int ParseTskKeyTypeId() => TskKeyType switch
        {
            "ICOM TSK" => TskService.KeyTypeIcomTsk,
            "NON ICOM TSK" => TskService.KeyTypeNonIcomTsk,
            _ => TskService.KeyTypeTsk,
        };

        /// <summary>
        /// Parities are shown as two uppercase hex digits, e.g. 10 becomes 0A.
        /// </summary>
        private static TskRow ToRow(TskRecord record) => new()
        {
            Name = record.Name,
            VariableHex = record.VariableHex,
            NormalParity = record.NormalParity.ToString("X2"),
            InverseParity = record.InverseParity.ToString("X2"),
        };

        /// <summary>
        /// The variable is forced to 30 hex digits, which is 15 bytes: shorter text is padded with
        /// zeros on the right and longer text is cut, e.g. ABC becomes ABC followed by 27 zeros;
        /// non-hex text makes Convert throw.
        /// </summary>
        private static TskRecord FromRow(TskRow row) => new()
        {
            Name = row.Name,
            Variable = Convert.FromHexString(row.VariableHex.Length == 30 ? row.VariableHex : row.VariableHex.PadRight(30, '0').Substring(0, 30)),
            NormalParity = Convert.ToByte(row.NormalParity, 16),
            InverseParity = Convert.ToByte(row.InverseParity, 16),
        };

        [RelayCommand]
        private void AddFrequencyResource()
        {
            // The default name uses the row count plus one, so with two rows present the new one
            // is RESOURCE3.
            var row = new FrequencyResourceRow { Name = $"RESOURCE{FrequencyResources.Count + 1}" };
            FrequencyResources.Add(row);
            SelectedFrequencyResource = row;
        }

        [RelayCommand]
        private void RemoveFrequencyResource(FrequencyResourceRow? row)
        {
            if (row == null) return;
            FrequencyResources.Remove(row);
            // Selection moves to the first remaining row, or to null when none is left.
            if (ReferenceEquals(SelectedFrequencyResource, row))
                SelectedFrequencyResource = FrequencyResources.FirstOrDefault();
        }

        /// <summary>Recompute the cached channel count of a row and reject a bad list.</summary>
        private bool ValidateFrequencyRow(FrequencyResourceRow row)
        {
            // ChannelCount is refreshed even on failure, becoming 0, so the grid shows the row as
            // empty while the status names the parse error.
            var parsed = FrequencyResourceService.Parse(row.FrequencyText);
            row.ChannelCount = parsed.Ok ? parsed.Channels.Count : 0;
            if (!parsed.Ok)
            {
                StatusText = $"Frequency resource '{row.Name}': {parsed.Error}";
                return false;
            }
            return true;
        }

        /// <summary>Validate every row and return the parsed channel plans by resource name.</summary>
        internal async Task<Dictionary<string, List<int>>> CollectValidatedFrequencyResourcesAsync()
        {
            // Stops at the first invalid row and returns what it has so far, so callers detect
            // failure by comparing counts; trimmed names are the keys, so two rows with the same
            // trimmed name collapse into one entry.
            var result = new Dictionary<string, List<int>>();
            foreach (var row in FrequencyResources)
            {
                if (!ValidateFrequencyRow(row)) return result;
                var parsed = FrequencyResourceService.Parse(row.FrequencyText);
                result[row.Name.Trim()] = parsed.Channels;
            }
            await Task.CompletedTask;
            return result;
        }

        [RelayCommand]
        private async Task SaveFrequencyResourcesToDatabaseAsync()
        {
            try
            {
                // The save goes ahead only when every row parsed and every trimmed name is
                // distinct; otherwise it returns quietly, leaving the status set by validation
                // when a row failed to parse.
                if ((await CollectValidatedFrequencyResourcesAsync()).Count != FrequencyResources.Count)
                    return;
                var saved = 0;
                foreach (var row in FrequencyResources)
                {
                    // Names and text are saved untrimmed; if a later save throws, resources saved
                    // earlier in the loop stay saved and the catch reports the error.
                    await _frequencyResourceService.SaveResourceAsync(row.Name, row.FrequencyText);
                    saved++;
                }
                StatusText = $"Saved {saved} frequency resource(s) to the database.";
            }
            catch (Exception ex)
            {
                StatusText = "Saving frequency resources failed: " + ex.Message;
            }
        }

        [RelayCommand]
        private async Task LoadFrequencyResourcesFromDatabaseAsync()
        {
            try
            {
                var summaries = await _frequencyResourceService.ListResourcesAsync();
                // The list is cleared before loading, so a failing detail load leaves only the
                // resources loaded before it.
                FrequencyResources.Clear();
                foreach (var s in summaries)
                {
                    // Issues one detail query per summary; the stored source text is kept so the
                    // row can be parsed and saved again unchanged.
                    var detail = await _frequencyResourceService.LoadResourceAsync(s.Id);
                    FrequencyResources.Add(new FrequencyResourceRow
                    {
                        Name = detail.Name,
                        FrequencyText = detail.SourceText,
                        ChannelCount = detail.Channels.Count,
                    });
                }
                SelectedFrequencyResource = FrequencyResources.FirstOrDefault();
                StatusText = $"Loaded {summaries.Count} frequency resource(s) from the database.";
            }
            catch (Exception ex)
            {
                StatusText = "Loading frequency resources failed: " + ex.Message;
            }
        }

        [RelayCommand]
        private void ImportFrequencyResourceFile()
        {
            var dlg = new OpenFileDialog
            {
                Filter = "Frequency lists (*.txt;*.csv)|*.txt;*.csv|All files (*.*)|*.*",
                Title = "Import Frequency Resource",
            };
            if (dlg.ShowDialog() != true) return;
            try
            {
                // Non-empty lines are joined into one comma separated list.
                var lines = File.ReadAllLines(dlg.FileName)
                    .Select(l => l.Trim()).Where(l => l.Length > 0).ToList();
                if (lines.Count == 0)
                {
                    StatusText = $"The file '{Path.GetFileName(dlg.FileName)}' contains no frequencies.";
                    return;
                }
                var text = string.Join(", ", lines);
                var parsed = FrequencyResourceService.Parse(text);
                if (!parsed.Ok)
                {
                    StatusText = "Import failed: " + parsed.Error;
                    return;
                }
                // The file name without extension becomes the resource name, which is also the
                // name that hopsets are later matched against.
                var name = Path.GetFileNameWithoutExtension(dlg.FileName);
                var row = new FrequencyResourceRow
                {
                    Name = name,
                    FrequencyText = text,
                    ChannelCount = parsed.Channels.Count,
                };
                FrequencyResources.Add(row);
                SelectedFrequencyResource = row;
                StatusText = $"Imported '{name}' - {parsed.Channels.Count} channel(s). Save to the database to keep it.";
            }
            catch (Exception ex)
            {
                StatusText = "Import failed: " + ex.Message;
            }
        }

        [RelayCommand]
        private async Task GenerateHopsetAsync()
        {
            try
            {
                // A missing resource or a bad channel list throws here, and the catch turns it
                // into the status text.
                var resource = FrequencyResources.FirstOrDefault(
                    r => r.Name.Trim() == HopsetResourceName.Trim())
                    ?? throw new InvalidOperationException($"No frequency resource named '{HopsetResourceName}' - add one in the Frequency Resources panel.");
                var parsed = FrequencyResourceService.Parse(resource.FrequencyText);
                if (!parsed.Ok)
                    throw new InvalidOperationException($"Frequency resource '{resource.Name}': {parsed.Error}");
                // Unknown target text falls back to NetDef, the same mapping that TargetFromText
                // uses when saving.
                var target = HopsetTarget switch
                {
                    "Net Def+L7" => HopsetTargetDefinition.NetDefL7,
                    "Net Def+L7+L8" => HopsetTargetDefinition.NetDefL7L8,
                    "Common" => HopsetTargetDefinition.Common,
                    _ => HopsetTargetDefinition.NetDef,
                };
                var netId = ParseInt(HopsetNetId);
                var input = new HopsetGenerationInput
                {
                    Channels = parsed.Channels,
                    Target = target,
                    NetId = netId,
                    ResourceName = resource.Name.Trim(),
                };
                // The result carries the cell blocks kept in _pendingHopsets and the counts shown
                // in the row and the status.
                var result = SincgarsHopsetGeneration.Generate(input);
                // Example name: "RES1_NetDefL7_03", built from the resource name, the enum name
                // and the one-based position, zero-padded to two digits. After a removal the
                // position can repeat, so it is moved on past any name a row already has.
                var position = Hopsets.Count;
                string name;
                do name = $"{resource.Name.Trim()}_{target}_{++position:D2}";
                while (Hopsets.Any(h => h.Name == name));
                // The cell data is stored under the final unique name before the row appears, so
                // SaveHopsetsToDatabaseAsync can find it by that name.
                _pendingHopsets[name] = result;
                var row = new HopsetRow
                {
                    Name = name,
                    TargetDefinitionText = HopsetTarget,
                    NetId = netId,
                    LockoutWordCount = result.LockoutWordCount,
                    L7Used = result.L7Used,
                    L8Used = result.L8Used,
                    Generation = 1,
                };
                Hopsets.Add(row);
                SelectedHopset = row;
                // Optional parts are added only when nonzero or set, e.g. "generated 3 lockout
                // run(s), 12 word(s), L7 spill used".
                var summary = $"generated {result.Lockouts.Count} lockout run(s), {result.LockoutWordCount} word(s)";
                if (result.BitmapRowCount > 0)
                    summary += $", {result.BitmapRowCount} bitmap row(s)";
                if (result.UserBandCount > 0)
                    summary += $", {result.UserBandCount} user band(s)";
                if (result.L7Used)
                    summary += ", L7 spill used";
                if (result.L8Used)
                    summary += ", L8 spill used";
                StatusText = $"Hopset '{name}' {summary}.";
            }
            catch (Exception ex)
            {
                StatusText = "Hopset generation failed: " + ex.Message;
            }
        }

        [RelayCommand]
        private void RemoveHopset(HopsetRow? row)
        {
            if (row == null) return;
            // The cell data is dropped together with the row, which keeps the dictionary free of
            // names that no row uses.
            _pendingHopsets.Remove(row.Name);
            Hopsets.Remove(row);
            if (ReferenceEquals(SelectedHopset, row))
                SelectedHopset = Hopsets.FirstOrDefault();
        }

        [RelayCommand]
        private async Task SaveHopsetsToDatabaseAsync()
        {
            try
            {
                var saved = 0;
                foreach (var row in Hopsets)
                {
                    // Any row without cell data stops the loop with an error; rows earlier in the
                    // list are already saved by then.
                    if (!_pendingHopsets.TryGetValue(row.Name, out var generated))
                        throw new InvalidOperationException($"Hopset '{row.Name}' has no generated cell data - generate it first (recalled hopsets must be regenerated before saving).");
                    // FrequencyResourceId comes from the resource prefix of the hopset name and is
                    // 0 when no resource of that name is in the database.
                    var entity = new ReceivedKeyProcessorApp.Domain.Entities.SoiHopsetDefinitionEntity
                    {
                        Name = row.Name,
                        FrequencyResourceId = await ResolveFrequencyResourceIdAsync(row.Name),
                        TargetDefinition = (int)TargetFromText(row.TargetDefinitionText),
                        NetId = row.NetId,
                        Generation = row.Generation,
                        ActiveCommonCount = generated.ActiveCommonCount,
                        L7Used = generated.L7Used,
                        L8Used = generated.L8Used,
                        LockoutWordCount = generated.LockoutWordCount,
                        Cells = PackHopsetCells(generated),
                    };
                    await _soiDatabaseService.SaveHopsetAsync(entity);
                    saved++;
                }
                StatusText = $"Saved {saved} hopset definition(s) to the database.";
            }
            catch (Exception ex)
            {
                StatusText = "Saving hopsets failed: " + ex.Message;
            }
        }

        [RelayCommand]
        private async Task LoadHopsetsFromDatabaseAsync()
        {
            try
            {
                var summaries = await _soiDatabaseService.ListHopsetsAsync();
                Hopsets.Clear();
                // Cell data is cleared with the rows and refilled from each entity's blob, so
                // loaded hopsets can be saved again without regenerating them.
                _pendingHopsets.Clear();
                foreach (var s in summaries)
                {
                    var entity = await _soiDatabaseService.LoadHopsetAsync(s.Id);
                    // Summaries whose entity cannot be loaded are skipped, although the status
                    // count still includes them.
                    if (entity == null) continue;
                    var result = UnpackHopsetCells(entity);
                    _pendingHopsets[entity.Name] = result;
                    Hopsets.Add(new HopsetRow
                    {
                        Name = entity.Name,
                        TargetDefinitionText = TargetText((HopsetTargetDefinition)entity.TargetDefinition),
                        NetId = entity.NetId,
                        LockoutWordCount = entity.LockoutWordCount,
                        L7Used = entity.L7Used,
                        L8Used = entity.L8Used,
                        Generation = entity.Generation,
                    });
                }
                SelectedHopset = Hopsets.FirstOrDefault();
                StatusText = $"Loaded {summaries.Count} hopset definition(s) from the database.";
            }
            catch (Exception ex)
            {
                StatusText = "Loading hopsets failed: " + ex.Message;
            }
        }

        [RelayCommand]
        private void AddEpGroup()
        {
            // The next id is one more than the highest parsed id, or 2 when the list is empty
            // (default 1 plus 1), and unparsable ids count as 0; once the cap is reached, each
            // further row gets MaxEpId again.
            var nextId = EpGroups.Select(g => ParseInt(g.EpId)).DefaultIfEmpty(1).Max() + 1;
            if (nextId > EpShareGroupService.MaxEpId) nextId = EpShareGroupService.MaxEpId;
            var row = new EpShareGroupRow { EpId = nextId.ToString() };
            EpGroups.Add(row);
        }

        [RelayCommand]
        private void RemoveEpGroup(EpShareGroupRow? row)
        {
            if (row == null) return;
            EpGroups.Remove(row);
        }

        [RelayCommand]
        private async Task SaveEpGroupsToDatabaseAsync()
        {
            try
            {
                var saved = 0;
                foreach (var row in EpGroups)
                {
                    var epId = ParseInt(row.EpId);
                    int? hopsetId = null;
                    // Groups with id 2 or more must name a hopset already saved in the database;
                    // lower ids are stored with no hopset.
                    if (epId >= 2)
                    {
                        var hopset = await _soiDatabaseService.FindHopsetByNameAsync(row.HopsetName ?? "")
                            ?? throw new InvalidOperationException($"EP group {epId}: no hopset named '{row.HopsetName}' - generate and save one first.");
                        hopsetId = hopset.HopsetDefinitionId;
                    }
                    // Net type NON-ICOM is stored as 1 and any other text as 0; loading maps 1
                    // back to NON-ICOM and every other value to ICOM.
                    await _epShareGroupService.SaveGroupAsync(epId, row.Name, hopsetId, row.TskName ?? "", row.NetType == "NON-ICOM" ? 1 : 0);
                    saved++;
                }
                StatusText = $"Saved {saved} EP share group(s) to the database.";
            }
            catch (Exception ex)
            {
                StatusText = "Saving EP share groups failed: " + ex.Message;
            }
        }

        [RelayCommand]
        private async Task LoadEpGroupsFromDatabaseAsync()
        {
            try
            {
                var summaries = await _epShareGroupService.ListGroupsAsync();
                EpGroups.Clear();
                foreach (var s in summaries)
                {
                    EpGroups.Add(new EpShareGroupRow
                    {
                        EpId = s.EpId.ToString(),
                        Name = s.Name,
                        HopsetName = s.HopsetName,
                        TskName = s.TskName,
                        NetType = s.NetType == 1 ? "NON-ICOM" : "ICOM",
                    });
                }
                StatusText = $"Loaded {summaries.Count} EP share group(s) from the database.";
            }
            catch (Exception ex)
            {
                StatusText = "Loading EP share groups failed: " + ex.Message;
            }
        }

        /// <summary>Resolve a hopset's FrequencyResourceId by matching the shared name prefix.</summary>
        private async Task<int> ResolveFrequencyResourceIdAsync(string hopsetName)
        {
            // Drops the last two '_' parts (target and position) of the name format built in
            // GenerateHopsetAsync, so a resource name that itself contains '_' is kept whole.
            var resourceName = string.Join('_', hopsetName.Split('_').SkipLast(2));
            // When no resource matches, the id is 0 rather than an error.
            var match = await _frequencyResourceService.FindByNameAsync(resourceName);
            return match?.Id ?? 0;
        }

        /// <summary>
        /// Inverse of TargetText; both fall back to plain Net Def for unknown values.
        /// </summary>
        private static HopsetTargetDefinition TargetFromText(string text) => text switch
        {
            "Net Def+L7" => HopsetTargetDefinition.NetDefL7,
            "Net Def+L7+L8" => HopsetTargetDefinition.NetDefL7L8,
            "Common" => HopsetTargetDefinition.Common,
            _ => HopsetTargetDefinition.NetDef,
        };

        private static string TargetText(HopsetTargetDefinition target) => target switch
        {
            HopsetTargetDefinition.NetDefL7 => "Net Def+L7",
            HopsetTargetDefinition.NetDefL7L8 => "Net Def+L7+L8",
            HopsetTargetDefinition.Common => "Common",
            _ => "Net Def",
        };

        /// <summary>Pack the 6 common sets + L7 + L8 + net cell blocks into 576 bytes for the entity.</summary>
        private static byte[] PackHopsetCells(HopsetGenerationResult result)
        {
            // Layout: the six common sets at offsets 0, 64, …, 320, L7 at 384, L8 at 448 and the
            // net set at 512, each 64 bytes, so 9 × 64 = 576; absent L7, L8 or net blocks stay
            // zero.
            var data = new byte[576];
            for (var i = 0; i < 6; i++)
                Array.Copy(result.CommonSets[i], 0, data, i * 64, 64);
            if (result.L7 != null)
                Array.Copy(result.L7, 0, data, 384, 64);
            if (result.L8 != null)
                Array.Copy(result.L8, 0, data, 448, 64);
            if (result.NetSet != null)
                Array.Copy(result.NetSet, 0, data, 512, 64);
            return data;
        }

        /// <summary>Rebuild a <see cref="HopsetGenerationResult"/> from the 576-byte entity cell blob.</summary>
        private static HopsetGenerationResult UnpackHopsetCells(ReceivedKeyProcessorApp.Domain.Entities.SoiHopsetDefinitionEntity entity)
        {
            var result = new HopsetGenerationResult();
            var data = entity.Cells;
            // A blob of any other length leaves the cell arrays as the new result creates them,
            // while the counts and flags below are still copied from the entity.
            if (data.Length == 576)
            {
                for (var i = 0; i < 6; i++)
                    result.CommonSets[i] = data[(i * 64)..(i * 64 + 64)];
                var l7Offset = 384;
                var l8Offset = 448;
                var netOffset = 512;
                // L7 and L8 come back only when their flags are set, so the zero blocks stored for
                // unused spills return as null; each range expression copies into a new array.
                result.L7 = entity.L7Used ? data[l7Offset..(l7Offset + 64)] : null;
                result.L8 = entity.L8Used ? data[l8Offset..(l8Offset + 64)] : null;
                result.NetSet = data[netOffset..(netOffset + 64)];
            }
            result.ActiveCommonCount = entity.ActiveCommonCount;
            result.L7Used = entity.L7Used;
            result.L8Used = entity.L8Used;
            result.LockoutWordCount = entity.LockoutWordCount;
            return result;
        }

        /// <summary>Export the common lockout messages and one hopset CT3 message per loadset net.</summary>
        [RelayCommand]
        private async Task ExportHopsetMessagesAsync()
        {
            var dialog = new SaveFileDialog
            {
                Filter = "CT3 message files (*.ct3)|*.ct3|All files (*.*)|*.*",
                FileName = $"{LstFilename}_hopsets.ct3",
            };
            if (dialog.ShowDialog() != true) return;
            try
            {
                // Net definitions are rebuilt from the rows first, which also resolves TSKs and EP
                // cell sets for the nets.
                var nets = await BuildNetDefinitionsAsync();
                // FileMode.Create replaces any existing file, and the using declaration closes the
                // stream at the end of the try block.
                using var stream = new FileStream(dialog.FileName, FileMode.Create);
                // One resolution per distinct EP id, resolved before writing.
                var resolutions = new Dictionary<int, EpResolution?>();
                // Only EP ids 2 and above are linked, since BuildNetDefinitionsAsync maps every
                // other id to NullGroupId; a null resolution is still stored, so later lookups by
                // id always find the key.
                foreach (var epId in nets.Where(n => n.EpId >= 2).Select(n => n.EpId).Distinct())
                    resolutions[epId] = await _epShareGroupService.ResolveAsync(epId);
                // Common lockout messages first, once.
                var firstLinked = nets.FirstOrDefault(n => n.EpId >= 2 && n.CellSet != null);
                // The common section comes only from the first net that is linked and has a cell
                // set; nets linked to other EP ids add no common section of their own.
                if (firstLinked != null && resolutions[firstLinked.EpId] is { } first)
                {
                    var common = SincgarsLoadsetService.BuildCommonSection(
                        first.CommonSets, first.Hopset?.ActiveCommonCount ?? 0, first.L7, first.L8);
                    var count = 0;
                    foreach (var lo in common)
                    {
                        // Lockout keynames count up from L001, so the third message is L003, and
                        // each message carries the first linked net's name, EP id and net type.
                        var lockoutBytes = SincgarsLoadsetService.BuildLockoutMessage(
                            firstLinked.NetName, lo.Cells.SelectMany(c => c.Bytes).ToArray(),
                            $"L{count + 1:D3}", (byte)firstLinked.EpId, (byte)first.NetType);
                        stream.Write(lockoutBytes);
                        count++;
                    }
                }
                foreach (var net in nets)
                {
                    // Linked nets use H plus the three-digit EP id as keyname, e.g. EP 5 gives
                    // H005; unlinked nets get no keyname, EP id 0 and net type 0.
                    var keyname = net.EpId >= 2 ? $"H{net.EpId:D3}" : null;
                    var epId = net.EpId >= 2 ? (byte)net.EpId : (byte)0;
                    var netType = net.EpId >= 2 ? (byte)(resolutions[net.EpId]?.NetType ?? 0) : (byte)0;
                    var bytes = SincgarsLoadsetService.BuildHopsetMessage(net, keyname, epId, netType);
                    stream.Write(bytes);
                }
                StatusText = "Hopset CT3 messages written to " + Path.GetFileName(dialog.FileName) + ".";
            }
            catch (Exception ex)
            {
                StatusText = "Export failed: " + ex.Message;
            }
        }

        [RelayCommand]
        private void AddLoadsetNet()
        {
            LoadsetNets.Add(new SincgarsNetRow());
        }

        [RelayCommand]
        private void RemoveLoadsetNet(SincgarsNetRow? row)
        {
            if (row == null) return;
            LoadsetNets.Remove(row);
        }

        /// <summary>
        /// Compiles the loadset nets, their TSKs and the common lockout section of
        /// the first EP-linked net into a .LST loadset file.
        /// </summary>
        [RelayCommand]
        private async Task GenerateLstAsync()
        {
            var dialog = new SaveFileDialog
            {
                Filter = "LST loadset files (*.lst)|*.lst|All files (*.*)|*.*",
                FileName = LstFilename + ".lst",
            };
            if (dialog.ShowDialog() != true) return;
            try
            {
                var nets = await BuildNetDefinitionsAsync();
                IReadOnlyList<ReceivedKeyProcessorApp.Services.Soi.RbecsCommonLockout>? commonSection = null;
                var firstLinked = nets.FirstOrDefault(n => n.EpId >= 2 && n.CellSet != null);
                if (firstLinked != null)
                {
                    // Only the first linked net's EP group supplies the common lockout section;
                    // with no linked net or no resolution, the file is built with a null section.
                    var resolution = await _epShareGroupService.ResolveAsync(firstLinked.EpId);
                    if (resolution != null)
                    {
                        commonSection = SincgarsLoadsetService.BuildCommonSection(
                            resolution.CommonSets,
                            resolution.Hopset?.ActiveCommonCount ?? 0,
                            resolution.L7,
                            resolution.L8);
                    }
                }
                // ParseKeynames always supplies exactly six names, with blanks for any that are
                // missing.
                var bytes = SincgarsLoadsetService.BuildLstFile(LstFilename, ParseKeynames(), nets, commonSection);
                File.WriteAllBytes(dialog.FileName, bytes);
                StatusText = $"LST loadset written to {dialog.FileName} ({bytes.Length} bytes).";
            }
            catch (Exception ex)
            {
                StatusText = "LST generation failed: " + ex.Message;
            }
        }

        [RelayCommand]
        private void LoadLstFile()
        {
            var dialog = new OpenFileDialog
            {
                Filter = "LST loadset files (*.lst)|*.lst|All files (*.*)|*.*",
                Title = "Open Hopset/Lockout Loadset",
            };
            if (dialog.ShowDialog() != true) return;
            try
            {
                LoadLoadsetFromBytes(File.ReadAllBytes(dialog.FileName), Path.GetFileNameWithoutExtension(dialog.FileName));
                StatusText = "Loaded loadset " + Path.GetFileName(dialog.FileName) + ".";
            }
            catch (Exception ex)
            {
                StatusText = "Failed to load the loadset: " + ex.Message;
            }
        }

        /// <summary>Populate the editor from a fresh LST image (recall path).</summary>
        internal void LoadLoadsetFromBytes(byte[] lstBytes, string recalledName)
        {
            // Parse errors are caught and reported here, so callers never receive them as
            // exceptions.
            try
            {
                var (name, keynames, nets) = SincgarsLoadsetService.ParseLstFile(lstBytes);
                // The name stored in the image takes priority; the recalled file name is used only
                // when the stored name is blank.
                LstFilename = string.IsNullOrWhiteSpace(name) ? recalledName : name;
                KeynamesText = string.Join(", ", keynames);
                LoadsetNets.Clear();
                foreach (var net in nets)
                {
                    // Only fields the LST image carries are restored: the window shows as
                    // first-last when WindowFirst is not negative, and TskHex stays blank when the
                    // TSK has no nonzero byte, so a later build looks the TSK up by name instead.
                    LoadsetNets.Add(new SincgarsNetRow
                    {
                        NetId = net.NetId.ToString(),
                        NetName = net.NetName,
                        Window = net.WindowFirst >= 0 ? $"{net.WindowFirst}-{net.WindowLast}" : string.Empty,
                        TskName = net.TskName,
                        TskHex = net.Tsk?.Any(b => b != 0) == true ? Convert.ToHexString(net.Tsk) : string.Empty,
                    });
                }
                StatusText = $"Recalled loadset '{recalledName}' ({nets.Count} net(s)).";
            }
            catch (Exception ex)
            {
                StatusText = "Failed to recall the loadset: " + ex.Message;
            }
        }

        /// <summary>Build the net definitions from the rows, resolving TSKs from the database by name when no explicit hex is given.</summary>
        private async Task<SincgarsNetDefinition[]> BuildNetDefinitionsAsync()
        {
            // Runs in row order and may write warnings to StatusText; a later warning replaces an
            // earlier one, and any later status write replaces them all.
            var nets = new List<SincgarsNetDefinition>();
            foreach (var row in LoadsetNets)
            {
                // EP ids outside 2 to MaxEpId, such as 0, 1 or blank text, become NullGroupId.
                var net = new SincgarsNetDefinition
                {
                    NetId = ParseInt(row.NetId),
                    NetName = row.NetName ?? string.Empty,
                    TskName = row.TskName ?? string.Empty,
                    EpId = ParseInt(row.EpId) is >= 2 and <= EpShareGroupService.MaxEpId ? ParseInt(row.EpId) : EpShareGroupService.NullGroupId,
                    TekDesignator = row.TekDesignator ?? string.Empty,
                    KekDesignator = row.KekDesignator ?? string.Empty,
                };
                // A window of 5-9 sets first 5 and last 9; a lone 5 sets both to 5; a blank window
                // leaves both values as the definition created them.
                var window = (row.Window ?? string.Empty).Trim();
                if (window.Length > 0)
                {
                    var parts = window.Split('-');
                    net.WindowFirst = ParseInt(parts[0]);
                    net.WindowLast = parts.Length > 1 ? ParseInt(parts[1]) : net.WindowFirst;
                }
                // Run text such as "3, 7-9" gives the runs (3,3) and (7,9); a non-numeric run
                // throws and ends the whole build.
                net.Lockouts = ParseRunList(row.Lockouts);
                var hex = (row.TskHex ?? string.Empty).Trim();
                if (hex.Length > 0)
                {
                    // Explicit hex takes priority: it is padded with zeros or cut to 32 digits,
                    // giving 16 bytes, while TSKs from the database supply the first 15 bytes of
                    // their wire variable.
                    net.Tsk = Convert.FromHexString(hex.PadRight(32, '0')[..32]);
                }
                else if (net.TskName.Length > 0)
                {
                    // A missing named TSK only sets a warning and leaves Tsk as the definition
                    // created it.
                    var tsk = await _tskService.FindByNameAsync(net.TskName);
                    if (tsk != null)
                        net.Tsk = tsk.ToWireVariable()[..15];
                    else
                        StatusText = $"Warning: no TSK named '{net.TskName}' in the database - using zeros.";
                }
                // Link the net cell set (and TSK, when not set explicitly) from the
                // EP share group; manual rows keep their own values.
                if (net.EpId >= 2)
                {
                    // Resolution failures are turned into a warning, so one EP id that cannot be
                    // resolved does not stop the whole loadset.
                    try
                    {
                        var resolution = await _epShareGroupService.ResolveAsync(net.EpId);
                        if (resolution != null)
                        {
                            // The cell set is filled only while still null; the EP group's TSK is
                            // used only when no explicit hex was typed, and it then replaces any
                            // TSK found by name.
                            net.CellSet ??= resolution.NetCellSet;
                            if (hex.Length == 0 && resolution.Tsk != null)
                            {
                                net.Tsk = resolution.Tsk.ToWireVariable()[..15];
                                if (net.TskName.Length == 0)
                                {
                                    net.TskName = resolution.TskName;
                                    // Writing the resolved name back to the row shows it in the
                                    // grid and lets later builds find the TSK by name.
                                    row.TskName = resolution.TskName;
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        StatusText = $"Warning: EP ID {net.EpId} could not be resolved ({ex.Message}) - " +
                                     "using the row's manual settings.";
                    }
                }
                nets.Add(net);
            }
            return nets.ToArray();
        }

        private string[] ParseKeynames()
        {
            // Always returns six names: extra tokens are dropped and missing ones are blank, e.g.
            // "A, B" gives A, B and four empty strings.
            var tokens = (KeynamesText ?? string.Empty).Split(',');
            var keynames = new string[6];
            for (int i = 0; i < 6; i++)
                keynames[i] = i < tokens.Length ? tokens[i].Trim() : string.Empty;
            return keynames;
        }

        /// <summary>
        /// These internal wrappers expose the same keyname parsing and net building as the LST
        /// commands.
        /// </summary>
        internal string[] ParseKeynamesForSave() => ParseKeynames();

        internal Task<SincgarsNetDefinition[]> BuildNetDefinitionsForSaveAsync() => BuildNetDefinitionsAsync();

        /// <summary>Parse a comma separated list of <c>start</c> / <c>start-end</c> timeslot runs.</summary>
        private static List<SincgarsHopsetCodec.LockoutRun> ParseRunList(string text)
        {
            var runs = new List<SincgarsHopsetCodec.LockoutRun>();
            // Empty tokens are skipped; int.Parse throws on non-numeric parts, and the exception
            // propagates to the caller.
            foreach (var token in (text ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = token.Trim().Split('-');
                if (parts.Length == 0 || string.IsNullOrWhiteSpace(parts[0])) continue;
                var start = int.Parse(parts[0].Trim());
                // A run with no end is one slot long, e.g. 4 gives (4,4); a third part, as in
                // 1-2-3, is ignored.
                var end = parts.Length > 1 ? int.Parse(parts[1].Trim()) : start;
                runs.Add(new SincgarsHopsetCodec.LockoutRun(start, end));
            }
            return runs;
        }

        /// <summary>
        /// The cast keeps only the low 16 bits, so 65537 becomes 1 and -1 becomes 65535; unparsable
        /// text becomes 0.
        /// </summary>
        private static ushort ParseUInt16(string text) => (ushort)ParseInt(text);

        /// <summary>
        /// Trims before parsing; null, blank or non-numeric text gives 0.
        /// </summary>
        private static int ParseInt(string? text) =>
            int.TryParse(text?.Trim(), out var value) ? value : 0;

        /// <summary>
        /// Falls back to TP 1 and, unlike ParseInt, does not trim the text.
        /// </summary>
        private static int ParseTp(string text) => int.TryParse(text, out var v) ? v : 1;

        /// <summary>Parse a comma separated list of net pointers, e.g. "1, 3, 7".</summary>
        private static List<ushort> ParsePointerList(string? text)
        {
            var list = new List<ushort>();
            foreach (var tok in (text ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries))
            {
                // Non-numeric, out-of-range and zero pointers are dropped, e.g. "1, x, 0, 3"
                // yields 1 and 3.
                if (ushort.TryParse(tok.Trim(), out var v) && v > 0)
                    list.Add(v);
            }
            return list;
        }

        /// <summary>Parse a frequency in MHz (optionally prefixed with M) into the .SOI 100 Hz unit.</summary>
        private static uint ParseFrequency(string? text)
        {
            var trimmed = (text ?? string.Empty).Trim();
            if (trimmed.Length == 0)
                return 0;
            if (trimmed.StartsWith("M", StringComparison.OrdinalIgnoreCase))
                trimmed = trimmed.Substring(1);
            // Example: 30.025 or M30.025 gives 30.025 × 10 000 = 300250 units of 100 Hz; parsing
            // follows the current culture's number format, and unparsable text gives 0, which the
            // load shows as a blank cell.
            if (double.TryParse(trimmed, out var mhz))
                return (uint)Math.Round(mhz * 10_000.0);
            return 0;
        }

        private static string FormatFrequency(uint value) =>
            SincgarsFrequencyCodec.FormatFrequency(value);

        // ------------------------------------------------------------------
        // Construction & commands
        // ------------------------------------------------------------------
        private readonly TskService _tskService;
        private readonly FrequencyResourceService _frequencyResourceService;
        private readonly EpShareGroupService _epShareGroupService;
        private readonly SoiDatabaseService _soiDatabaseService;
        private readonly MwodService _mwodService;

        /// <summary>
        /// Services are stored before NewEdition fills the editor with an empty edition; the
        /// expiration text is then computed from the default effective date.
        /// </summary>
        public SoiManagerViewModel(TskService tskService, FrequencyResourceService frequencyResourceService, EpShareGroupService epShareGroupService, SoiDatabaseService soiDatabaseService, MwodService mwodService)
        {
            _tskService = tskService;
            _frequencyResourceService = frequencyResourceService;
            _epShareGroupService = epShareGroupService;
            _soiDatabaseService = soiDatabaseService;
            _mwodService = mwodService;
            NewEdition();
            TskEffectiveDate = CryptoPeriodMath.ComputeDefaultEffectiveDate(DateTime.Today);
            UpdateTskComputedExpiration();
        }

        [RelayCommand]
        private void NewEdition()
        {
            Edition = "AA";
            TpStart = 1;
            TpEnd = 1;
            Classification = "Unclassified";
            CurrentFilePath = string.Empty;
            Suffixes.Clear();
            Expanders.Clear();
            Nets.Clear();
            Groups.Clear();
            Signals.Clear();
            for (int i = 1; i <= RdsSoiImage.MaxPyroRows; i++)
                Signals.Add(new SoiSignalRow { Index = i });
            RebuildTimePeriodRows();
            StatusText = "New SOI edition created.";
        }

        [RelayCommand]
        private void AddSuffix()
        {
            // Suffix and expander counts are capped at the image limits, and a refused add only
            // reports the limit.
            if (Suffixes.Count >= RdsSoiImage.MaxSuffixRows)
            {
                StatusText = $"Maximum of {RdsSoiImage.MaxSuffixRows} suffixes reached.";
                return;
            }
            Suffixes.Add(new SoiTextRow());
            // Suffix, expander and net changes rebuild the grid because its rows are derived from
            // these collections; group changes do not affect it.
            RebuildTimePeriodRows();
        }

        [RelayCommand]
        private void RemoveSuffix(SoiTextRow? row)
        {
            if (row == null) return;
            Suffixes.Remove(row);
            RebuildTimePeriodRows();
        }

        [RelayCommand]
        private void AddExpander()
        {
            if (Expanders.Count >= RdsSoiImage.MaxExpanderRows)
            {
                StatusText = $"Maximum of {RdsSoiImage.MaxExpanderRows} expanders reached.";
                return;
            }
            Expanders.Add(new SoiTextRow());
            RebuildTimePeriodRows();
        }

        [RelayCommand]
        private void RemoveExpander(SoiTextRow? row)
        {
            if (row == null) return;
            Expanders.Remove(row);
            RebuildTimePeriodRows();
        }

        [RelayCommand]
        private void AddNet()
        {
            Nets.Add(new SoiNetRow());
            RebuildTimePeriodRows();
        }

        [RelayCommand]
        private void RemoveNet(SoiNetRow? row)
        {
            if (row == null) return;
            Nets.Remove(row);
            RebuildTimePeriodRows();
        }

        [RelayCommand]
        private void AddGroup()
        {
            Groups.Add(new SoiGroupRow());
        }

        [RelayCommand]
        private void RemoveGroup(SoiGroupRow? row)
        {
            if (row == null) return;
            Groups.Remove(row);
        }

        partial void OnTpStartChanged(int value) => RebuildTimePeriodRows();
        partial void OnTpEndChanged(int value) => RebuildTimePeriodRows();
        /// <summary>
        /// Changing the selected TP only rebuilds the grid, so values typed for the previous TP are
        /// discarded, not stored.
        /// </summary>
        partial void OnSelectedTimePeriodTextChanged(string value) => RebuildTpGrid();

        private void RebuildTimePeriodRows()
        {
            TimePeriodOptions.Clear();
            // With TpStart 3 and TpEnd 5 the options are 3, 4 and 5; when TpEnd is below TpStart
            // the list stays empty and the selection is left unchanged.
            for (int tp = TpStart; tp <= TpEnd; tp++)
                TimePeriodOptions.Add(tp.ToString());
            // Setting the selection fires OnSelectedTimePeriodTextChanged, which rebuilds the
            // grid; the call below rebuilds it again in either case.
            if (TimePeriodOptions.Count > 0 && !TimePeriodOptions.Contains(SelectedTimePeriodText))
                SelectedTimePeriodText = TimePeriodOptions[0];
            RebuildTpGrid();
        }

        private void RebuildTpGrid()
        {
            // Every row is recreated from its source, so callsigns, frequencies, callwords and
            // assignment values typed into the grid are lost on any rebuild;
            // NewEditionInternalFromData refills them after its own rebuild.
            TimePeriodRows.Clear();
            AssignmentRows.Clear();

            foreach (var net in Nets)
            {
                TimePeriodRows.Add(new SoiTpNetRow
                {
                    NetName = net.Name,
                    NetClass = net.NetClass,
                });
            }

            foreach (var suffix in Suffixes)
            {
                AssignmentRows.Add(new SoiAssignmentRow
                {
                    Description = suffix.Text,
                    Kind = "Suffix",
                });
            }
            foreach (var exp in Expanders)
            {
                AssignmentRows.Add(new SoiAssignmentRow
                {
                    Description = exp.Text,
                    Kind = "Expander",
                });
            }
        }

        [RelayCommand]
        private void OpenFile()
        {
            var dlg = new OpenFileDialog
            {
                Filter = "SOI files (*.soi;*.dat)|*.soi;*.dat|All files (*.*)|*.*",
                Title = "Open SOI Edition",
            };
            if (dlg.ShowDialog() != true) return;

            try
            {
                // Three input shapes: a .SOI file, a raw compressed
                // .DAT image, or a .CT3 stream that may carry one or more SOI files.
                var rawBytes = File.ReadAllBytes(dlg.FileName);
                SoiEditionData data;
                // Files starting with the four ASCII bytes R, K, S and O go to SoiFileService.Load
                // and keep their path for later saves.
                if (rawBytes.Length >= 4 && rawBytes[0] == 'R' && rawBytes[1] == 'K' && rawBytes[2] == 'S' && rawBytes[3] == 'O')
                {
                    data = SoiFileService.Load(dlg.FileName);
                    CurrentFilePath = dlg.FileName;
                }
                else if (SoiCt3Transfer.LooksLikeSoiTransfer(rawBytes))
                {
                    // Only the first SOI file in the stream is loaded and the others are just
                    // named in the status; a blank edition falls back to AA, and a classification
                    // outside 1 to 3 keeps the imported value.
                    var transfers = SoiCt3Transfer.ParseSoiTransferStream(rawBytes);
                    var first = transfers[0];
                    data = SoiFileService.ImportCompressedImage(first.CompressedImage, first.TpStart, first.TpEnd,
                        string.IsNullOrWhiteSpace(first.Edition) ? "AA" : first.Edition);
                    data.Edition = string.IsNullOrWhiteSpace(first.Edition) ? data.Edition : first.Edition;
                    data.Classification = first.Classification is >= 1 and <= 3 ? first.Classification : data.Classification;
                    Classification = ClassificationNames.TryGetValue(data.Classification, out var name) ? name : Classification;
                    CurrentFilePath = string.Empty;
                    LoadFromData(data);
                    StatusText = transfers.Count == 1
                        ? $"Loaded SOI transfer '{first.FileName}' (edition {first.Edition}, TP {first.TpStart}-{first.TpEnd})."
                        : $"Loaded '{first.FileName}' (1 of {transfers.Count} SOI files in the stream: " + string.Join(", ", transfers.Select(t => t.FileName)) + ").";
                    // Returns early because this path has already loaded the data and set its own
                    // status.
                    return;
                }
                else
                {
                    // Anything else is treated as a raw compressed image, with TP 1 to 1 and
                    // edition AA.
                    data = SoiFileService.ImportCompressedImage(rawBytes, 1, 1, "AA");
                    CurrentFilePath = string.Empty;
                }
                LoadFromData(data);
                StatusText = "Loaded " + Path.GetFileName(dlg.FileName) + ".";
            }
            catch (Exception ex)
            {
                StatusText = "Failed to open: " + ex.Message;
            }
        }

        [RelayCommand]
        private void SaveFile()
        {
            // With no current path the save asks for one, and the chosen path then becomes
            // current.
            if (string.IsNullOrEmpty(CurrentFilePath))
            {
                SaveFileAs();
                return;
            }
            SaveTo(CurrentFilePath);
        }

        [RelayCommand]
        private void SaveFileAs()
        {
            // Suggests the name built from edition and TP range for a new edition, otherwise the
            // current file's name.
            var dlg = new SaveFileDialog
            {
                Filter = "SOI files (*.soi)|*.soi",
                FileName = Path.GetFileName(string.IsNullOrEmpty(CurrentFilePath)
                    ? SoiCt3Transfer.BuildSoiFileName(Edition, TpStart, TpEnd)
                    : CurrentFilePath),
            };
            if (dlg.ShowDialog() != true) return;
            // The chosen path becomes current before saving, so it stays current even if the save
            // fails.
            CurrentFilePath = dlg.FileName;
            SaveTo(dlg.FileName);
        }

        private void SaveTo(string path)
        {
            try
            {
                var data = BuildEditionData();
                SoiFileService.Save(path, data);
                StatusText = "Saved " + Path.GetFileName(path) + ".";
            }
            catch (Exception ex)
            {
                StatusText = "Failed to save: " + ex.Message;
            }
        }

        [RelayCommand]
        private void ExportCt3Stream()
        {
            var dlg = new SaveFileDialog
            {
                Filter = "CT3 stream files (*.ct3)|*.ct3|All files (*.*)|*.*",
                FileName = SoiCt3Transfer.BuildSoiFileName(Edition, TpStart, TpEnd) + ".ct3",
            };
            if (dlg.ShowDialog() != true) return;
            try
            {
                var data = BuildEditionData();
                // The CT3 stream is built from the same edition data as a .SOI save.
                var bytes = SoiFileService.ExportCt3Stream(data);
                File.WriteAllBytes(dlg.FileName, bytes);
                StatusText = "CT3 stream exported to " + Path.GetFileName(dlg.FileName) + ".";
            }
            catch (Exception ex)
            {
                StatusText = "Export failed: " + ex.Message;
            }
        }

        internal SoiEditionData BuildEditionData()
        {
            // An unknown classification name gives code 0, because FirstOrDefault returns a
            // default pair when nothing matches.
            var data = new SoiEditionData
            {
                Edition = Edition,
                TpStart = TpStart,
                TpEnd = TpEnd,
                Classification = ClassificationNames.FirstOrDefault(kvp => kvp.Value == Classification).Key,
            };

            // Signals -> 17 meaning codes.
            foreach (var sig in Signals)
                data.SmokePyroMeanings[sig.Index - 1] = (byte)sig.CurrentMeaningIndex;

            // Suffix / expander text.
            data.Suffixes = Suffixes.Select(s => s.Text).ToList();
            data.Expanders = Expanders.Select(e => e.Text).ToList();

            // Net side.
            data.Nets = Nets.Select(n => new SoiNetEntry
            {
                NetId = ParseUInt16(n.NetId),
                Name = n.Name ?? string.Empty,
                NetClass = n.NetClass switch
                {
                    "Fixed" => SoiNetClass.Fixed,
                    "Random" => SoiNetClass.Random,
                    _ => SoiNetClass.NoCallword,
                },
            }).ToList();

            // Group pointers are parsed from text, which drops zero and non-numeric entries.
            data.Groups = Groups.Select(g => new SoiGroupEntry
            {
                Name = g.Name ?? string.Empty,
                NetPointers = ParsePointerList(g.NetPointers),
            }).ToList();

            // The grid's callwords of the nets of one class, in net order.
            List<string> CallwordsOf(SoiNetClass netClass) => TimePeriodRows
                .Where((r, idx) => idx < data.Nets.Count && data.Nets[idx].NetClass == netClass)
                .Select(r => r.Callword ?? string.Empty).ToList();

            // Build per-time-period payloads from the shared net grid. Callsigns and
            // per-TP frequencies are captured for the selected TP only; other TPs
            // carry blank values. Fixed callwords belong to the whole edition, so every TP
            // carries them.
            foreach (var tpText in TimePeriodOptions)
            {
                // Every TP gets an entry with blank sign and countersign and the same fixed
                // callwords; e.g. nets Fixed, Random, Fixed with grid callwords A, B, C give fixed
                // callwords A and C.
                var entry = new SoiTimePeriodEntry
                {
                    TimePeriod = int.Parse(tpText),
                    Sign = string.Empty,
                    Countersign = string.Empty,
                    FixedCallwords = CallwordsOf(SoiNetClass.Fixed),
                };
                data.TimePeriods.Add(entry);
            }

            // Persist the grid's callsigns / frequencies into the entry matching the
            // currently selected time period.
            int selectedTp = ParseTp(SelectedTimePeriodText);
            // If the selected TP lies outside the range, no entry matches, and every TP is saved
            // without callsigns, frequencies, random callwords or assignments.
            var current = data.TimePeriods.FirstOrDefault(t => t.TimePeriod == selectedTp);
            if (current != null)
            {
                // The loop body runs only while both a grid row and a net exist, so with no nets
                // or no grid rows the selected entry's callsign, frequency and random callword
                // lists stay as the entry created them.
                for (int n = 0; n < TimePeriodRows.Count && n < data.Nets.Count; n++)
                {
                    var row = TimePeriodRows[n];
                    current.Sign ??= string.Empty;
                    // Callsigns and frequencies are taken from every grid row.
                    current.Callsigns = TimePeriodRows.Select(r => r.Callsign ?? string.Empty).ToList();
                    // Frequencies pair the manual and cue values of each grid row, converted to
                    // 100 Hz units; blank cells become 0.
                    current.Frequencies = TimePeriodRows.Select(r => new SoiFrequencyEntry
                    {
                        Manual = ParseFrequency(r.ManualFrequency),
                        Cue = ParseFrequency(r.CueFrequency),
                    }).ToList();
                    // One random callword per Random net, in net order.
                    current.RandomCallwords = CallwordsOf(SoiNetClass.Random);
                }
                // Suffix and expander assignments, in the order the load reads them.
                current.SuffixIds = AssignmentRows.Where(a => a.Kind == "Suffix").Select(a => (byte)ParseInt(a.TpValue)).ToList();
                // Assignment values are cast to byte after ParseInt, so blank text becomes 0 and
                // 300 becomes 44.
                current.ExpanderIds = AssignmentRows.Where(a => a.Kind == "Expander").Select(a => (byte)ParseInt(a.TpValue)).ToList();
            }

            return data;
        }

        /// <summary>
        /// Replaces the whole edition editor with the given data; it does not change
        /// CurrentFilePath, which callers set themselves.
        /// </summary>
        internal void LoadFromData(SoiEditionData data)
        {
            NewEditionInternalFromData(data);
        }

        private void NewEditionInternalFromData(SoiEditionData data)
        {
            // Setting TpStart and TpEnd fires their hooks, which rebuild the grid from the old
            // nets; the explicit rebuild after the collections are refilled produces the grid that
            // is then populated.
            Edition = data.Edition;
            TpStart = data.TpStart;
            TpEnd = data.TpEnd;
            // Codes outside the header map show as Unclassified.
            Classification = ClassificationNames.TryGetValue(data.Classification, out var name) ? name : "Unclassified";

            Suffixes.Clear();
            foreach (var s in data.Suffixes)
                Suffixes.Add(new SoiTextRow { Text = s });

            Expanders.Clear();
            foreach (var e in data.Expanders)
                Expanders.Add(new SoiTextRow { Text = e });

            Signals.Clear();
            for (int i = 1; i <= RdsSoiImage.MaxPyroRows; i++)
            {
                // Signal rows are recreated for every pyro slot, and a meaning code of 0 marks a
                // slot as unassigned; SmokePyroMeanings must hold at least MaxPyroRows codes.
                Signals.Add(new SoiSignalRow
                {
                    Index = i,
                    CurrentMeaningIndex = data.SmokePyroMeanings[i - 1],
                    Assigned = data.SmokePyroMeanings[i - 1] != 0,
                });
            }

            Nets.Clear();
            foreach (var n in data.Nets)
            {
                Nets.Add(new SoiNetRow
                {
                    NetId = n.NetId.ToString(),
                    Name = n.Name,
                    NetClass = n.NetClass switch
                    {
                        SoiNetClass.Fixed => "Fixed",
                        SoiNetClass.Random => "Random",
                        _ => "No Callword",
                    },
                });
            }

            Groups.Clear();
            foreach (var g in data.Groups)
            {
                Groups.Add(new SoiGroupRow
                {
                    Name = g.Name,
                    NetPointers = string.Join(", ", g.NetPointers),
                });
            }

            // The rebuild has to follow the refill of Nets, Suffixes and Expanders, because the
            // grid and assignment rows are derived from them and are filled below by position.
            RebuildTimePeriodRows();

            // Populate the grid's per-TP callsigns / frequencies from the selected time period.
            int selectedTp = ParseTp(SelectedTimePeriodText);
            // The selected TP survives the load when it lies in the new range and otherwise
            // becomes TpStart, so that TP's values are the ones shown.
            var current = data.TimePeriods.FirstOrDefault(t => t.TimePeriod == selectedTp);
            if (current != null)
            {
                // Rows beyond the stored callsigns stay blank; frequencies of 0 show as empty
                // cells, matching ParseFrequency's mapping of blank text to 0.
                for (int n = 0; n < TimePeriodRows.Count && n < current.Callsigns.Count; n++)
                {
                    var row = TimePeriodRows[n];
                    row.Callsign = current.Callsigns[n];
                    if (n < current.Frequencies.Count)
                    {
                        var freq = current.Frequencies[n];
                        row.CueFrequency = freq.Cue == 0 ? string.Empty : FormatFrequency(freq.Cue);
                        row.ManualFrequency = freq.Manual == 0 ? string.Empty : FormatFrequency(freq.Manual);
                    }
                    // The k-th Fixed or Random net takes the k-th fixed or random callword.
                    if (data.Nets.Count > n && data.Nets[n].NetClass != SoiNetClass.NoCallword)
                    {
                        var callwords = data.Nets[n].NetClass == SoiNetClass.Fixed ? current.FixedCallwords : current.RandomCallwords;
                        // k counts the earlier nets of the same class, e.g. with nets Fixed,
                        // Random, Fixed the third net gets k = 1 and takes the second fixed
                        // callword.
                        int k = data.Nets.Take(n).Count(x => x.NetClass == data.Nets[n].NetClass);
                        if (k < callwords.Count)
                            row.Callword = callwords[k];
                    }
                }
            }

            // Load suffix / expander timeslot assignments into the assignment grid.
            if (current != null)
            {
                // idx walks the suffix rows first and then the expander rows; with 2 suffixes, the
                // row at idx 3 takes expander id 1.
                int idx = 0;
                foreach (var a in AssignmentRows)
                {
                    if (a.Kind == "Suffix" && idx < current.SuffixIds.Count)
                        a.TpValue = current.SuffixIds[idx].ToString();
                    else if (a.Kind == "Expander" && (idx - Suffixes.Count) < current.ExpanderIds.Count && idx >= Suffixes.Count)
                        a.TpValue = current.ExpanderIds[idx - Suffixes.Count].ToString();
                    idx++;
                }
            }
        }

        [RelayCommand]
        private void ImportMwodFile()
        {
            var dlg = new OpenFileDialog
            {
                Filter = "MWOD files (*.txt;*.csv)|*.txt;*.csv|All files (*.*)|*.*",
                Title = "Import MWOD File",
            };
            if (dlg.ShowDialog() != true) return;
            try
            {
                // The file is parsed before the list is cleared, so a failed parse keeps the
                // current rows.
                var result = MwodService.ParseFile(File.ReadAllText(dlg.FileName));
                if (!result.Ok)
                {
                    StatusText = "MWOD import failed: " + result.Error;
                    return;
                }
                var baseName = Path.GetFileNameWithoutExtension(dlg.FileName);
                MwodRows.Clear();
                int withWarnings = 0;
                foreach (var row in result.Rows)
                {
                    // Several rows get distinct names built from the file name and the row index,
                    // e.g. PLAN #2; a single row takes the bare file name.
                    var entry = new MwodEntryRow
                    {
                        Name = result.Rows.Count > 1 ? $"{baseName} #{row.Index}" : baseName,
                        RowIndex = row.Index,
                        SourceText = row.SourceText,
                    };
                    // Each of the six segments is shown with three decimals, and
                    // SaveMwodsToDatabaseAsync parses that text back.
                    for (int s = 0; s < 6; s++)
                        entry.Segments[s] = row.Segments[s].ToString("0.000");
                    if (row.Warning.Length > 0)
                    {
                        withWarnings++;
                        // Warnings are appended to the source text in parentheses, and this
                        // combined text is what gets saved.
                        entry.SourceText = row.SourceText + "   (" + row.Warning + ")";
                    }
                    MwodRows.Add(entry);
                }
                StatusText = withWarnings > 0
                    ? $"Imported {result.Rows.Count} MWOD row(s) from '{baseName}' - {withWarnings} warning(s): see the rows (TWOD/FMT-NET window)."
                    : $"Imported {result.Rows.Count} MWOD row(s) from '{baseName}'. Save to the database to keep them.";
            }
            catch (Exception ex)
            {
                StatusText = "MWOD import failed: " + ex.Message;
            }
        }

        [RelayCommand]
        private async Task SaveMwodsToDatabaseAsync()
        {
            try
            {
                var saved = 0;
                foreach (var row in MwodRows)
                {
                    // Segments are parsed back from the grid text; a non-numeric cell throws and
                    // stops the loop, leaving earlier rows saved.
                    var segments = row.Segments.Select(s =>
                    {
                        if (!double.TryParse(s, out var v))
                            throw new InvalidOperationException($"MWOD '{row.Name}': '{s}' is not a frequency.");
                        return v;
                    }).ToList();
                    // A blank day is stored as 0, which loading shows as blank again; non-numeric
                    // text also becomes 0 through ParseInt.
                    var day = string.IsNullOrWhiteSpace(row.DayOfMonth) ? 0 : ParseInt(row.DayOfMonth);
                    await _mwodService.SaveMwodAsync(new MwodDetail
                    {
                        Name = row.Name,
                        RowIndex = row.RowIndex,
                        DayOfMonth = day,
                        SourceText = row.SourceText,
                        Segments = segments,
                    });
                    saved++;
                }
                StatusText = $"Saved {saved} MWOD row(s) to the database.";
            }
            catch (Exception ex)
            {
                StatusText = "Saving MWODs failed: " + ex.Message;
            }
        }

        [RelayCommand]
        private async Task LoadMwodsFromDatabaseAsync()
        {
            try
            {
                var summaries = await _mwodService.ListMwodsAsync();
                MwodRows.Clear();
                foreach (var s in summaries)
                {
                    // Missing details are skipped, although the status still counts every summary.
                    var detail = await _mwodService.LoadMwodAsync(s.Id);
                    if (detail == null) continue;
                    var row = new MwodEntryRow
                    {
                        Name = detail.Name,
                        RowIndex = detail.RowIndex,
                        DayOfMonth = detail.DayOfMonth > 0 ? detail.DayOfMonth.ToString() : "",
                        SourceText = detail.SourceText,
                    };
                    // At most six segments are copied; a shorter stored list leaves the remaining
                    // cells as the new row created them.
                    for (int i = 0; i < 6 && i < detail.Segments.Count; i++)
                        row.Segments[i] = detail.Segments[i].ToString("0.000");
                    MwodRows.Add(row);
                }
                StatusText = $"Loaded {summaries.Count} MWOD row(s) from the database.";
            }
            catch (Exception ex)
            {
                StatusText = "Loading MWODs failed: " + ex.Message;
            }
        }
    }
}
