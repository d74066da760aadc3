using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.EntityFrameworkCore;
using Microsoft.Win32;
using ReceivedKeyProcessorApp.Domain.Models;
using ReceivedKeyProcessorApp.Infrastructure.Data;
using ReceivedKeyProcessorApp.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace ReceivedKeyProcessorApp.ViewModels
{
    /// <summary>
    /// Test Key Generation page: the fields of a TestKeyGenerationRequest, a preview of the
    /// editions and segments it makes, and the generated keys to save, export or send.
    /// </summary>
    public partial class TestKeyGenerationViewModel : ObservableObject
    {
        /// <summary>The page has no material type field; test keys are filed as TrKEKDataGenerator files them.</summary>
        private const int TestKeyMaterialType = 1;

        /// <summary>
        /// Empty until Generate succeeds. Save, Export and Send use only this list, never the
        /// current fields. Whenever it is replaced, SendCommand must be notified so that CanSend is
        /// asked again.
        /// </summary>
        private List<ShortTitle> _generatedShortTitles = new();

        // Basic information
        [ObservableProperty] private string _shortTitle = string.Empty;
        [ObservableProperty] private string _startingEdition = string.Empty;
        [ObservableProperty] private string _endingEdition = string.Empty;

        // Key properties
        [ObservableProperty] private int _keyUse;
        [ObservableProperty] private int _keyType;
        [ObservableProperty] private int _classification;
        [ObservableProperty] private int _keySource;
        [ObservableProperty] private int _keyStatus;
        [ObservableProperty] private int _keyLength;
        [ObservableProperty] private int _caveat;
        [ObservableProperty] private int _registerNumber;

        // Date and period
        [ObservableProperty] private DateTime? _effectiveDate;
        [ObservableProperty] private string _cryptoPeriod = string.Empty;
        [ObservableProperty] private string _supersessionRate = string.Empty;

        // Additional settings
        [ObservableProperty] private string _textId = string.Empty;
        [ObservableProperty] private int _alc;
        [ObservableProperty] private int _natoOwnership;

        // Lookup lists, filled by InitializeAsync
        [ObservableProperty] private List<KeyUse> _keyUses = new();
        [ObservableProperty] private List<KeyType> _keyTypes = new();
        [ObservableProperty] private List<Classification> _classifications = new();
        [ObservableProperty] private List<KeyStatus> _keyStatuses = new();
        [ObservableProperty] private List<Caveat> _caveats = new();
        [ObservableProperty] private List<AccountingLegendCode> _accountingLegendCodes = new();
        [ObservableProperty] private List<Ownership> _ownerships = new();

        // Output
        [ObservableProperty] private string _statusMessage = string.Empty;
        [ObservableProperty] private string _resultsText = string.Empty;
        [ObservableProperty] private string _errorMessage = string.Empty;
        [ObservableProperty] private string _previewText = string.Empty;

        /// <summary>The crypto period names SegmentDatingService dates by ("custom" needs units the page does not ask for).</summary>
        public List<string> CryptoPeriods { get; } = Enum.GetNames<SegmentDatingService.CryptoPeriod>()
            .Where(n => n != nameof(SegmentDatingService.CryptoPeriod.Custom)).Select(n => n.ToLowerInvariant()).ToList();

        public List<string> SupersessionRates { get; } = Enum.GetNames<SegmentDatingService.SupersessionPeriod>()
            .Select(n => n.ToLowerInvariant()).ToList();

        /// <summary>The segments of the last Calculate or Generate, each with its Edition.</summary>
        public ObservableCollection<Segment> SegmentPreview { get; } = new();

        /// <summary>Starts with every field at its default.</summary>
        public TestKeyGenerationViewModel()
        {
            // Clear also empties _generatedShortTitles and notifies SendCommand, so Send starts
            // disabled.
            Clear();
        }

        /// <summary>Fills the combo box lists from the database lookup tables.</summary>
        public async Task InitializeAsync()
        {
            try
            {
                await using var db = new KeyContext();
                // The queries run one after another because a single EF Core context cannot run
                // queries in parallel. Ordering by id keeps the combo box order stable.
                KeyUses = await db.KeyUses.OrderBy(k => k.KeyUseId).ToListAsync();
                KeyTypes = await db.KeyTypes.OrderBy(k => k.KeyTypeId).ToListAsync();
                Classifications = await db.Classifications.OrderBy(c => c.ClassificationId).ToListAsync();
                KeyStatuses = await db.KeyStatuses.OrderBy(k => k.KeyStatusId).ToListAsync();
                Caveats = await db.Caveats.OrderBy(c => c.CaveatId).ToListAsync();
                AccountingLegendCodes = await db.AccountingLegendCodes.OrderBy(a => a.AccountingLegendCodeId).ToListAsync();
                Ownerships = await db.Ownerships.OrderBy(o => o.OwnershipId).ToListAsync();
            }
            catch (Exception ex)
            {
                // The lists loaded before the failing query keep their rows, and the rest stay
                // empty.
                ShowError($"Could not load the lookup lists: {ex.Message}");
            }
        }

        #region Reset commands

        [RelayCommand]
        private void ResetBasicInformation()
        {
            ShortTitle = string.Empty;
            // With the same starting and ending edition, a request covers a single edition.
            StartingEdition = "A";
            EndingEdition = "A";
        }

        /// <summary>The defaults are the TrKEK test request of TrKEKDataGenerator.</summary>
        [RelayCommand]
        private void ResetKeyProperties()
        {
            KeyUse = 8;
            KeyType = 8;
            Classification = 1;
            KeySource = 2;
            KeyStatus = 0;
            KeyLength = 32;
            Caveat = 1;
            RegisterNumber = 0;
        }

        [RelayCommand]
        private void ResetDateAndPeriod()
        {
            EffectiveDate = DateTime.Today;
            // These must be among the lower-case names in CryptoPeriods and SupersessionRates.
            CryptoPeriod = "daily";
            SupersessionRate = "monthly";
        }

        [RelayCommand]
        private void ResetAdditionalSettings()
        {
            TextId = string.Empty;
            Alc = 1;
            NatoOwnership = 1;
        }

        #endregion

        #region Button commands

        /// <summary>Shows the editions and segments that Generate would make.</summary>
        [RelayCommand]
        private void Calculate()
        {
            // This is static and does not touch the database or _generatedShortTitles. After a
            // Calculate, Save and Send still act on the last Generate.
            var (success, message, shortTitle) = TestKeyGenerationService.CalculateEditions(BuildRequest());
            if (!success)
            {
                ShowError(message);
                return;
            }

            // On success the service returns a short title, hence the null-forgiving operator.
            ShowPreview(shortTitle!);
            ShowStatus(message);
        }

        [RelayCommand]
        private async Task GenerateAsync()
        {
            await using var db = new KeyContext();
            // The context is disposed when this method returns. Save later opens a new context for
            // these same objects.
            var (success, message, shortTitles) = await new TestKeyGenerationService(db).GenerateTestKeys(BuildRequest());
            if (!success)
            {
                ShowError(message);
                return;
            }

            // The list is replaced before notifying, so CanSend sees the new count.
            _generatedShortTitles = shortTitles;
            SendCommand.NotifyCanExecuteChanged();
            // The preview shows only the first short title. ResultsText lists the editions of all
            // of them.
            ShowPreview(shortTitles[0]);
            ResultsText = string.Join(Environment.NewLine, shortTitles.SelectMany(DescribeEditions));
            ShowStatus(message);
        }

        [RelayCommand]
        private async Task SaveAsync()
        {
            if (_generatedShortTitles.Count == 0)
            {
                ShowError("Generate keys before saving.");
                return;
            }

            await using var db = new KeyContext();
            var (success, message) = await new TestKeyGenerationService(db).SaveKeysToDatabase(_generatedShortTitles);
            if (success)
                ShowStatus(message);
            else
                ShowError($"Saving failed: {message}");
        }

        [RelayCommand]
        private void Export()
        {
            if (_generatedShortTitles.Count == 0)
            {
                ShowError("Generate keys before exporting.");
                return;
            }

            var dialog = new SaveFileDialog
            {
                Filter = "XML files (*.xml)|*.xml|All files (*.*)|*.*",
                DefaultExt = "xml",
                FileName = $"{_generatedShortTitles[0].NationalShortTitle.Replace(' ', '_')}_TestKeys.xml"
            };
            // ShowDialog returns bool?, and both null and false count as cancel.
            if (dialog.ShowDialog() != true)
                return;

            try
            {
                TestKeyGenerationService.ExportKeysToXml(_generatedShortTitles, dialog.FileName);
                ShowStatus($"Exported the test keys to {dialog.FileName}");
            }
            catch (Exception ex)
            {
                ShowError($"Export failed: {ex.Message}");
            }
        }

        /// <summary>
        /// Hands the generated keys to the fill device through LoadExeService as an 8727 file, as
        /// the database page's Send to SKL does; the page's Cancel button is SendCancelCommand.
        /// </summary>
        [RelayCommand(IncludeCancelCommand = true, CanExecute = nameof(CanSend))]
        private async Task SendAsync(CancellationToken cancellationToken)
        {
            // The segments of every edition of every generated short title, kept in order, go into
            // one file.
            var segments = _generatedShortTitles.SelectMany(st => st.Edition).SelectMany(e => e.Segment).ToList();
            string tempFile = Path.Combine(Path.GetTempPath(),
                $"{_generatedShortTitles[0].NationalShortTitle.Replace(' ', '_')}_{DateTime.Now:yyyyMMdd_HHmmss}.8727.bin");
            // The file is written inside the try, so the finally runs even when the write, the
            // send or a cancellation ends it early.
            try
            {
                File.WriteAllBytes(tempFile, new FDUExportService().Generate8727Content(segments, true));
                // Lines are appended, so the Generate results stay above the send output.
                // Progress<T> reports on the thread that created it.
                var progress = new Progress<string>(line => ResultsText += line + Environment.NewLine);
                var result = await new LoadExeService().ExecuteAsync(new LoadExeParameters
                {
                    FilePath = tempFile,
                    PrependFdu = false,
                    DiscreteFdu = true,
                    ActivityDescription = "Test Key Generation"
                }, progress, cancellationToken);
                if (result.Success)
                    ShowStatus($"Sent {segments.Count} segment(s) to the fill device.");
                else
                    ShowError($"Sending failed (exit code {result.ExitCode}): {result.Error}");
            }
            catch (OperationCanceledException)
            {
                ShowStatus("Sending cancelled.");
            }
            finally
            {
                // Runs on success, failure and cancellation alike.
                new ReceivedKeyProcessorApp.Models.Zeroize().ZeroizeFile(tempFile);
            }
        }

        /// <summary>
        /// This is the CanExecute of SendCommand. It is asked again only after
        /// NotifyCanExecuteChanged.
        /// </summary>
        private bool CanSend() => _generatedShortTitles.Count > 0;

        /// <summary>Resets every field and drops the generated keys and all output.</summary>
        [RelayCommand]
        private void Clear()
        {
            ResetBasicInformation();
            ResetKeyProperties();
            ResetDateAndPeriod();
            ResetAdditionalSettings();
            _generatedShortTitles = new();
            SendCommand.NotifyCanExecuteChanged();
            SegmentPreview.Clear();
            // The chained assignment sets all four outputs to empty.
            PreviewText = ResultsText = StatusMessage = ErrorMessage = string.Empty;
        }

        [RelayCommand]
        private void CopyStatusAndResults() => Clipboard.SetText($"{StatusMessage}{Environment.NewLine}{ResultsText}");

        [RelayCommand]
        private void CopyError() => Clipboard.SetText(ErrorMessage);

        #endregion

        private TestKeyGenerationRequest BuildRequest() => new()
        {
            ShortTitle = ShortTitle,
            StartingEdition = StartingEdition,
            EndingEdition = EndingEdition,
            KeyUse = KeyUse,
            KeyType = KeyType,
            StartingEffectiveDate = EffectiveDate ?? DateTime.Today,
            Classification = Classification,
            KeySource = KeySource,
            KeyStatus = KeyStatus,
            TextId = TextId,
            KeyLength = KeyLength,
            Caveat = Caveat,
            RegisterNumber = RegisterNumber,
            ALC = Alc,
            NATOOwnership = NatoOwnership,
            CryptoPeriod = CryptoPeriod,
            SupersessionRate = SupersessionRate,
            MaterialType = TestKeyMaterialType,
            GenerationMode = KeyGenerationMode.Random
        };

        private void ShowPreview(ShortTitle shortTitle)
        {
            SegmentPreview.Clear();
            foreach (var segment in shortTitle.Edition.SelectMany(e => e.Segment))
                SegmentPreview.Add(segment);
            PreviewText = string.Join(Environment.NewLine, DescribeEditions(shortTitle));
        }

        private static IEnumerable<string> DescribeEditions(ShortTitle shortTitle) =>
            shortTitle.Edition.Select(e =>
                $"{shortTitle.NationalShortTitle} edition {e.EditionName}: {e.Segment.Count} segment(s), {e.EffectiveDate} to {e.SupersessionDate}");

        private void ShowStatus(string message)
        {
            StatusMessage = message;
            // A success message clears any earlier error.
            ErrorMessage = string.Empty;
        }

        private void ShowError(string message)
        {
            StatusMessage = message;
            // The status line repeats the error so that it is visible where success messages
            // appear.
            ErrorMessage = message;
        }
    }
}
