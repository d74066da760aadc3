using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Win32;
using ReceivedKeyProcessorApp.Contracts.Services;
using ReceivedKeyProcessorApp.Models;
using ReceivedKeyProcessorApp.Services;

namespace ReceivedKeyProcessorApp.ViewModels
{
    /// <summary>
    /// The 8727 FDU Viewer page: File 1 is split into its FDUs (or read as one raw binary tag),
    /// and with File 2 chosen too the two are compared FDU by FDU. The file slots, the FDU list
    /// and the selection live in IFDUViewerStateService, so they survive navigation.
    /// </summary>
    public partial class FDUViewerViewModel : ObservableObject
    {
        private const string NoFile = "No file selected";
        private const string Prompt = "Select an 8727 file or a raw binary tag file.";

        private readonly IFDUViewerService _fduViewerService;
        private readonly IFDUViewerStateService _state;

        [ObservableProperty] private string _fileName1 = NoFile;
        [ObservableProperty] private long _fileSize1;
        [ObservableProperty] private bool _hasFile1;
        [ObservableProperty] private string _fileName2 = NoFile;
        [ObservableProperty] private long _fileSize2;
        [ObservableProperty] private bool _hasFile2;
        [ObservableProperty] private bool _isRawBinaryMode;

        [ObservableProperty] private ObservableCollection<FDU> _fDUs = new();
        [ObservableProperty] private FDU? _selectedFDU;
        [ObservableProperty] private string _selectedFDUDetails = string.Empty;

        [ObservableProperty] private ObservableCollection<AlignedFDUPair> _alignedPairs = new();
        [ObservableProperty] private AlignedFDUPair? _selectedPair;
        [ObservableProperty] private string _pinnedFDU1Details = string.Empty;
        [ObservableProperty] private string _pinnedFDU2Details = string.Empty;

        [ObservableProperty] private string _statusMessage = Prompt;

        public FDUViewerViewModel(IFDUViewerService fduViewerService, IFDUViewerStateService state)
        {
            _fduViewerService = fduViewerService;
            _state = state;
            if (_state.HasState)
                RestoreState();
        }

        private void RestoreState()
        {
            FileName1 = _state.FileName1 ?? NoFile;
            FileSize1 = _state.FileSize1;
            HasFile1 = _state.HasFile1;
            FileName2 = _state.FileName2 ?? NoFile;
            FileSize2 = _state.FileSize2;
            HasFile2 = _state.HasFile2;
            IsRawBinaryMode = _state.IsRawBinaryMode;
            // The stored selection is read before FDUs is replaced. If replacing the list clears
            // the selection, OnSelectedFDUChanged writes null into the state, and the restore
            // would then have nothing to put back.
            var selected = _state.SelectedFDU;
            FDUs = new ObservableCollection<FDU>(_state.FDUs ?? new List<FDU>());
            SelectedFDU = selected;
            ShowDetails();
            // Comparison results are not kept in the state service, so they are rebuilt from the
            // stored paths. The task is not awaited; a failure only shows up in StatusMessage
            // through CompareAsync's catch.
            if (HasFile1 && HasFile2)
                _ = CompareAsync();
        }

        partial void OnSelectedFDUChanged(FDU? value)
        {
            _state.SelectedFDU = value;
            ShowDetails();
        }

        /// <summary>The selected FDU's details, or the summary table of File 1 when none is selected.</summary>
        private void ShowDetails()
        {
            // A selected FDU takes precedence over the table. With no selection and an empty list,
            // the details are empty.
            SelectedFDUDetails = SelectedFDU != null
                ? FDUReportBuilder.BuildFduDetails(SelectedFDU)
                : FDUs.Count > 0 ? FDUReportBuilder.BuildFduTable("File 1", FileName1, FDUs) : string.Empty;
        }

        [RelayCommand]
        private async Task SelectFile1()
        {
            var path = PickFile("Select File 1");
            if (path == null)
                return;
            // The path has to be in the state before LoadFile1Async runs, because that method
            // reads _state.FilePath1 rather than a parameter.
            _state.FilePath1 = path;
            _state.FileName1 = FileName1 = Path.GetFileName(path);
            _state.FileSize1 = FileSize1 = new FileInfo(path).Length;
            _state.HasFile1 = HasFile1 = true;
            // The load runs before the compare, so with File 2 present the comparison's status
            // message replaces the load message.
            await LoadFile1Async();
            if (HasFile2)
                await CompareAsync();
        }

        [RelayCommand]
        private async Task SelectFile2()
        {
            var path = PickFile("Select File 2");
            if (path == null)
                return;
            _state.FilePath2 = path;
            _state.FileName2 = FileName2 = Path.GetFileName(path);
            _state.FileSize2 = FileSize2 = new FileInfo(path).Length;
            _state.HasFile2 = HasFile2 = true;
            // File 2 is never parsed on its own; it only takes part in the comparison.
            if (HasFile1)
                await CompareAsync();
        }

        private static string? PickFile(string title)
        {
            var dialog = new OpenFileDialog { Title = title, Filter = "All files (*.*)|*.*" };
            // ShowDialog returns null or false when the dialog is cancelled, and both give a null
            // path.
            return dialog.ShowDialog() == true ? dialog.FileName : null;
        }

        private async Task LoadFile1Async()
        {
            var path = _state.FilePath1!;
            try
            {
                // The mode is written to the state before parsing. If the parse then throws, the
                // new mode stays alongside the previous FDU list.
                _state.IsRawBinaryMode = IsRawBinaryMode = !await _fduViewerService.HasClean8727StructureAsync(path);
                var fdus = IsRawBinaryMode
                    ? await _fduViewerService.ParseRawBinaryTagFileAsync(path)
                    : await _fduViewerService.Parse8727FileAsync(path);
                _state.FDUs = fdus;
                FDUs = new ObservableCollection<FDU>(fdus);
                // The old selection belonged to the previous list. Clearing it also writes null to
                // the state through OnSelectedFDUChanged.
                SelectedFDU = null;
                ShowDetails();
                // In raw mode the message reads the first FDU's tag type. An empty result throws
                // here, and the catch below reports it as a read failure.
                StatusMessage = IsRawBinaryMode
                    ? $"{FileName1}: read as a raw binary tag ({fdus[0].BinaryTagType})."
                    : $"{FileName1}: {fdus.Count} FDUs.";
            }
            catch (Exception ex)
            {
                StatusMessage = $"Could not read {FileName1}: {ex.Message}";
            }
        }

        private async Task CompareAsync()
        {
            try
            {
                // Both files are read again from their paths, independently of the FDUs list shown
                // for File 1.
                var pairs = await _fduViewerService.CompareFilesWithAlignmentAsync(_state.FilePath1!, _state.FilePath2!);
                AlignedPairs = new ObservableCollection<AlignedFDUPair>(pairs);
                // Any status other than Match counts as a differing position.
                int differing = pairs.Count(p => p.Status != ComparisonStatus.Match);
                StatusMessage = differing == 0
                    ? $"The files match ({pairs.Count} FDUs)."
                    : $"{differing} of {pairs.Count} FDU positions differ.";
            }
            catch (Exception ex)
            {
                StatusMessage = $"Could not compare the files: {ex.Message}";
            }
        }

        /// <summary>Pins the two FDUs of a compared position side by side.</summary>
        [RelayCommand]
        private void SelectAlignedPair(AlignedFDUPair? pair)
        {
            if (pair == null)
                return;
            SelectedPair = pair;
            // A null side means the position exists only in the other file.
            PinnedFDU1Details = pair.FDU1 != null ? FDUReportBuilder.BuildFduDetails(pair.FDU1) : "(not in File 1)";
            PinnedFDU2Details = pair.FDU2 != null ? FDUReportBuilder.BuildFduDetails(pair.FDU2) : "(not in File 2)";
        }

        [RelayCommand]
        private void ClearPinnedFDUs()
        {
            SelectedPair = null;
            PinnedFDU1Details = string.Empty;
            PinnedFDU2Details = string.Empty;
        }

        [RelayCommand]
        private void ResetFileSelection()
        {
            // The state is cleared first. The later SelectedFDU = null then writes null into the
            // already cleared state.
            _state.Clear();
            FileName1 = FileName2 = NoFile;
            FileSize1 = FileSize2 = 0;
            HasFile1 = HasFile2 = false;
            IsRawBinaryMode = false;
            FDUs = new ObservableCollection<FDU>();
            SelectedFDU = null;
            AlignedPairs = new ObservableCollection<AlignedFDUPair>();
            // This also clears SelectedPair.
            ClearPinnedFDUs();
            StatusMessage = Prompt;
        }
    }
}
