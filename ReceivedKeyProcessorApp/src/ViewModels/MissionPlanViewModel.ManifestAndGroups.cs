using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Runtime.Intrinsics.X86;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;
using ReceivedKeyProcessorApp.Domain.Models;
using ReceivedKeyProcessorApp;
using System.Resources;
using System.Runtime.Versioning;
using ReceivedKeyProcessorApp.Core.Models;
using ReceivedKeyProcessorApp.Services;
using ReceivedKeyProcessorApp.Helpers;

using System.Collections.Concurrent;


#pragma warning disable CS8625 // Cannot convert null literal to non-nullable reference type

namespace ReceivedKeyProcessorApp.ViewModels
{
    public partial class MissionPlanViewModel : ObservableObject
    {
        // Sends a single mission group to UPhil
        [RelayCommand]
        async Task SendGroupToUPhil(MissionGroupViewModel? group)
        {
            if (group == null) return;

            // Cross-group duplicate identity check. Spec: same Short Title,
            // Edition, Start Date, and CVLL = same mid/kmd/ksd combo as one
            // already in the mission. Block before composition so the user
            // sees a precise reason instead of a mid_kmd_ksd manifest error.
            var dupes = MissionValidationService.Validate(MissionGroups)
                .Where(f => f.IsBlocking && f.GroupNumbers.Contains(group.GroupNumber))
                .ToList();
            // The whole mission is validated, but only blocking findings that name this group stop
            // the send. Conflicts among other groups do not block it.
            if (dupes.Count > 0)
            {
                LogDebug($"[SendGroupToUPhil] Blocked: group {group.GroupNumber} has a duplicate mission identity");
                System.Windows.MessageBox.Show(
                    $"Group {group.GroupNumber} cannot be sent: it has the same Short Title, Edition, Start Date, and CVLL as another mission group. Resolve the conflict first.",
                    "Mission Validation Error",
                    System.Windows.MessageBoxButton.OK,
                    System.Windows.MessageBoxImage.Error);
                return;
            }

            LogDebug($"[SendGroupToUPhil] Starting UPhil send for group {group.GroupNumber}...");

            try
            {
                // Get the load sequence for the current equipment profile
                string platform = EquipmentProfile?.Name ?? "L3Harris";
                if (!_loadSequences.TryGetValue(platform, out var sequence))
                {
                    // The fallback requires an "L3Harris" entry. Without one, the indexer throws
                    // and the send ends in the error box below.
                    sequence = _loadSequences["L3Harris"]; // Fallback
                }

                // --- DYNAMIC FOLDER OVERRIDE ---
                // Generate a unique temporary directory to isolate this specific group's files
                string tempBaseDir = Path.Combine(Path.GetTempPath(), "ReceivedKeyProcessorApp", "UPhil_Send", $"Group_{group.GroupNumber}_{Guid.NewGuid().ToString()}");
                // The user's folder is saved here and restored in the finally below, so a failed
                // send still leaves the chosen output path in place.
                string originalFileOutput = FileOutput;

                // Temporarily spoof the FileOutput path
                FileOutput = tempBaseDir;

                // Granular Feedback Logging
                // Progress<string> is captured on UI thread, so these callbacks can update UI if needed
                // or just log to the debug window.
                var progressReporter = new Progress<string>(msg => {
                    // The Progress instance is created here on the UI thread, so this callback is
                    // posted back to it.
                    LogDebug($"[SendGroupToUPhil] {msg}");
                });

                var cts = new CancellationTokenSource();

                try
                {
                    // Access MissionGroups to trigger creation
                    var createdGroups = this.MissionGroups;
                    CDcreateFromMissionGroups();
                    
                    // Initialize MKEK load continuers dictionary for multi-group resumption
                    _mkekLoadContinuers = new ConcurrentDictionary<MissionGroupViewModel, TaskCompletionSource<bool>>();

                    // This is awaited inside the inner try, so the temp folder is deleted and
                    // FileOutput restored only after the whole sequence has finished or thrown.
                    await SendGroupInSequenceAsync(group, tempBaseDir, sequence, progressReporter, cts.Token);

                    System.Windows.MessageBox.Show($"UPhil send for Group {group.GroupNumber} completed!", "Send Complete", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                }
                finally
                {
                    // Restore original environment state
                    FileOutput = originalFileOutput;
                    // Clean up temp directory safely regardless of success or failure
                    try
                    {
                        if (Directory.Exists(tempBaseDir))
                        {
                            // This is a recursive delete. A failure here is swallowed so that a
                            // locked leftover file cannot turn a completed send into an error.
                            Directory.Delete(tempBaseDir, true);
                        }
                    }
                    catch { /* Best effort cleanup */ }
                }

            }
            catch (Exception ex)
            {
                // By the time this runs, the finally above has already put FileOutput back.
                LogDebug($"[SendGroupToUPhil] Error", ex);
                System.Windows.MessageBox.Show($"Error during UPhil send: {ex.Message}", "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }



        /// <summary>
        /// Generates an SDA Manifest for the Mission Plan.
        /// </summary>
        private async Task GenerateSdaManifestAsync()
        {
            try
            {
                if (string.IsNullOrWhiteSpace(FileOutput))
                {
                    LogDebug("FileOutput not set, cannot generate manifest");
                    return;
                }

                // Only spaces are replaced. The folder must already exist under FileOutput, or no
                // manifest is written.
                var sanitizedMissionName = MissionName.Replace(" ", "_");
                var missionDir = new DirectoryInfo(Path.Combine(FileOutput, sanitizedMissionName));
                if (!missionDir.Exists)
                {
                    LogDebug($"Mission directory does not exist: {missionDir.FullName}");
                    return;
                }

                // An empty mission gives "" for both dates. Dates that are null or do not parse
                // are skipped, and if none parse the date is "".
                var manifest = new Domain.Models.SdaManifest
                {
                    MissionName = MissionName,
                    EquipmentProfile = EquipmentProfile?.Name ?? "",
                    StartDate = MissionGroups.Any() ? (MissionGroups.Where(g => ParseGroupDate(g.StartDate) != null).OrderBy(g => ParseGroupDate(g.StartDate)).Select(g => g.StartDate).FirstOrDefault() ?? "") : "",
                    EndDate = MissionGroups.Any() ? (MissionGroups.Where(g => ParseGroupDate(g.EndDate) != null).OrderBy(g => ParseGroupDate(g.EndDate)).Select(g => g.EndDate).LastOrDefault() ?? "") : "",
                    CreatedAt = DateTime.UtcNow.ToString("o"),
                    Version = "1.0",
                    Location = new LocationData { Aor = new List<AorData>() },
                    Keys = _exportKeysManifest
                };

                // The file name is fixed, so a second export overwrites the earlier manifest in
                // the same mission folder.
                var manifestPath = Path.Combine(missionDir.FullName, "mids_jtrs_manifest.json");
                var json = JsonConvert.SerializeObject(manifest, Newtonsoft.Json.Formatting.Indented);
                // Encoding.UTF8 writes a byte-order mark at the start of the file.
                await File.WriteAllTextAsync(manifestPath, json, Encoding.UTF8);

                LogDebug($"Mission Plan SDA manifest created at {manifestPath}");
                ExportStatus = $"Created at: {missionDir.FullName}";
            }
            catch (Exception ex)
            {
                // On failure, ExportStatus is left unchanged and the error is only logged.
                LogDebug($"Error generating SDA manifest", ex);
            }
        }

        private static DateTime? ParseGroupDate(string? value)
        {
            return DateTime.TryParse(value, out var parsed) ? parsed : (DateTime?)null;
        }

        /// <summary>
        /// Handles the logic for Task Waiting activity.
        /// </summary>
        [RelayCommand(CanExecute = nameof(AllowedToExecute))]
        private async Task TaskWaiting()
        {
            try
            {
                // Simulation (for testing only!)
                IsBusy = true;
                await Task.Delay(5000);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.ToString());
            }
            finally
            {
                IsBusy = false;
            }
        }

        [RelayCommand]
        private void MissionPlanAdd()
        {
            // Add and Delete both reset to a fresh mission.
            InitializeNewMission();
        }

        [RelayCommand]
        private void MissionPlanDelete()
        {
            InitializeNewMission();
        }

        [RelayCommand]
        private void AddMissionGroup()
        {
            var newGroup = new MissionGroupViewModel(this); // Pass 'this' as parent
            // Numbering assumes groups stay numbered 1..n in list order. Remove and move renumber
            // every group to keep that true.
            newGroup.GroupNumber = MissionGroups.Count + 1;
            newGroup.HeaderText = $"Mission Group {newGroup.GroupNumber}";

            // Inherit the previous group's short title and advance editions for
            // any loaded from that group.
            var lastGroup = MissionGroups.Count > 0 ? MissionGroups[^1] : null;
            // When the previous group has a BTEK title and edition, only those are carried over.
            // The start date is advanced only in the else branch.
            if (lastGroup is not null && lastGroup.BTEKShortTitle is not null && lastGroup.BTEKEdition is not null)
            {
                newGroup.BTEKShortTitle = lastGroup.BTEKShortTitle;

                // Advance to the next edition in sequence, falling back to the highest available edition.
                var nextEdition = newGroup.BTEKEditions
                    .FirstOrDefault(e => EditionSequencing.IsNextInSequence(lastGroup.BTEKEdition.EditionName, e.EditionName));
                // The order of preference is the next edition in sequence, then the highest
                // edition by NameToValue, then whatever edition the new group already had.
                newGroup.BTEKEdition = nextEdition ?? newGroup.BTEKEditions.OrderBy(e => EditionSequencing.NameToValue(e.EditionName)).LastOrDefault() ?? newGroup.BTEKEdition;

                LogDebug($"[AddMissionGroup] Pre-filled BTEK from group {lastGroup.GroupNumber}: '{newGroup.BTEKShortTitle.NationalShortTitle}' edition '{newGroup.BTEKEdition?.EditionName ?? "none"}', StartDate={newGroup.StartDate}");
            }
            else if (lastGroup is not null)
            {
                // Advance to the first day of the next month after the previous group's end date
                if (DateTime.TryParse(lastGroup.EndDate, out var endDt))
                {
                    // This moves to the first day of the following month. For example, an end of
                    // 03/17/2025 gives 04/01/2025, and 12/31/2025 gives 01/01/2026. If the end
                    // date does not parse, the new group keeps its default start date.
                    var nextMonthDt = new DateTime(endDt.Year, endDt.Month, 1).AddMonths(1);
                    newGroup.StartDate = nextMonthDt.ToString("MM/dd/yyyy");
                }
            }

            // Set KS0 visibility based on current equipment profile
            newGroup.IsKS0Visible = EquipmentProfile?.Name == "Collins/Raytheon";
            // AN/PRC-161 specific fields (MKEK, EFEK, GPS) visibility and labels
            newGroup.IsANPRC161SpecificVisible = EquipmentProfile?.Name == "AN/PRC-161";
            // AN/PRC-161 shows a single KEK label, and every other profile, including none, gets
            // the WKEK / WBKEK label.
            newGroup.WKEKLabel = EquipmentProfile?.Name == "AN/PRC-161" ? "KEK:" : "WKEK / WBKEK:";



            MissionGroups.Add(newGroup);
            OnPropertyChanged("MissionGroups");
        }

        [RelayCommand]
        private void RemoveMissionGroup(MissionGroupViewModel groupToRemove)
        {
            LogDebug($"RemoveMissionGroup called with group: {groupToRemove?.HeaderText}");

            // This check comes before the null and membership checks, so with a single group even
            // a null request shows the warning.
            if (MissionGroups.Count <= 1)
            {
                System.Windows.MessageBox.Show("Cannot remove the last mission group. At least one group must remain.", "Warning!", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                return;
            }

            if (groupToRemove != null && MissionGroups.Contains(groupToRemove))
            {
                // Clean up event subscriptions
                groupToRemove.Dispose();

                // Dispose runs before removal so the group's subscriptions are released while it
                // is still reachable here.
                MissionGroups.Remove(groupToRemove);

                // Update group numbers and headers for remaining groups
                for (int i = 0; i < MissionGroups.Count; i++)
                {
                    // Later groups shift down by one, so removing group 2 of 4 renumbers the old 3
                    // and 4 as 2 and 3.
                    MissionGroups[i].GroupNumber = i + 1;
                    MissionGroups[i].HeaderText = $"Mission Group {i + 1}";
                }

                OnPropertyChanged("MissionGroups");
            }
        }

        /// <summary>
        /// Returns the edition immediately following <paramref name="current"/>
        /// in the available <paramref name="editions"/> collection, or null if
        /// there is no next edition. Used by Duplicate Group so the new group
        /// advances through the catalog (UG1 → UG1A → UG1B → null).
        /// </summary>
        private static ReceivedKeyProcessorApp.Domain.Models.Edition? NextEditionOrNull(
            System.Collections.ObjectModel.ObservableCollection<ReceivedKeyProcessorApp.Domain.Models.Edition> editions,
            ReceivedKeyProcessorApp.Domain.Models.Edition? current)
        {
            // With no current edition, the duplicate gets none as well, rather than the first
            // edition in the catalog.
            if (current is null || editions is null || editions.Count == 0) return null;
            return editions.FirstOrDefault(e =>
                ReceivedKeyProcessorApp.Services.EditionSequencing.IsNextInSequence(current.EditionName, e.EditionName));
        }

        [RelayCommand]
        private void DuplicateMissionGroup(MissionGroupViewModel groupToDuplicate)
        {
            if (groupToDuplicate == null) return;

            // Create rich clone of the group
            var newGroup = new MissionGroupViewModel(this, groupToDuplicate.GetMissionPlanGroup());

            newGroup.GroupNumber = MissionGroups.Count + 1;
            newGroup.HeaderText = $"Mission Group {newGroup.GroupNumber} (Copy)";
            newGroup.IsKS0Visible = EquipmentProfile?.Name == "Collins/Raytheon";
            // AN/PRC-161 specific fields (MKEK, EFEK, GPS) visibility and labels
            newGroup.IsANPRC161SpecificVisible = EquipmentProfile?.Name == "AN/PRC-161";
            // The clone may carry visibility settings from its source, so the current profile is
            // applied again here.
            newGroup.WKEKLabel = EquipmentProfile?.Name == "AN/PRC-161" ? "KEK:" : "WKEK / WBKEK:";

            // Copy the short titles for all key types (BTEK, WKEK, KS-0, MKEK,
            // EFEK, GPS); editions are advanced by one step below.
            newGroup.BTEKShortTitle = groupToDuplicate.BTEKShortTitle;
            newGroup.WKEKShortTitle = groupToDuplicate.WKEKShortTitle;
            newGroup.KS0ShortTitle  = groupToDuplicate.KS0ShortTitle;
            newGroup.MKEKShortTitle = groupToDuplicate.MKEKShortTitle;
            newGroup.EFEKShortTitle = groupToDuplicate.EFEKShortTitle;
            newGroup.GPSShortTitle  = groupToDuplicate.GPSShortTitle;

            // Editions: navigate to the NEXT edition in the short title's catalog.
            // If no next edition exists, the edition is left empty.
            newGroup.BTEKEdition = NextEditionOrNull(groupToDuplicate.BTEKEditions, groupToDuplicate.BTEKEdition);
            newGroup.WKEKEdition = NextEditionOrNull(groupToDuplicate.WKEKEditions, groupToDuplicate.WKEKEdition);
            newGroup.KS0Edition  = NextEditionOrNull(groupToDuplicate.KS0Editions,  groupToDuplicate.KS0Edition);
            newGroup.MKEKEdition = NextEditionOrNull(groupToDuplicate.MKEKEditions, groupToDuplicate.MKEKEdition);
            newGroup.EFEKEdition = NextEditionOrNull(groupToDuplicate.EFEKEditions, groupToDuplicate.EFEKEdition);
            newGroup.GPSEdition  = NextEditionOrNull(groupToDuplicate.GPSEditions,  groupToDuplicate.GPSEdition);
            // The editions above are picked from the source group's lists. The copied lists below
            // hold the same Edition instances, so each picked edition is still one of the choices.
            newGroup.EncryptionType = groupToDuplicate.EncryptionType;

            // CRITICAL: Copy the segment configuration
            newGroup.BTEKSegmentStartDay = groupToDuplicate.BTEKSegmentStartDay;

            // Copy the available editions lists
            newGroup.BTEKEditions = new ObservableCollection<Domain.Models.Edition>(groupToDuplicate.BTEKEditions);
            // Each list is a new collection, so adding or removing editions on one group leaves
            // the other unchanged.
            newGroup.WKEKEditions = new ObservableCollection<Domain.Models.Edition>(groupToDuplicate.WKEKEditions);
            newGroup.KS0Editions = new ObservableCollection<Domain.Models.Edition>(groupToDuplicate.KS0Editions);
            newGroup.MKEKEditions = new ObservableCollection<Domain.Models.Edition>(groupToDuplicate.MKEKEditions);
            newGroup.EFEKEditions = new ObservableCollection<Domain.Models.Edition>(groupToDuplicate.EFEKEditions);
            newGroup.GPSEditions = new ObservableCollection<Domain.Models.Edition>(groupToDuplicate.GPSEditions);

            // Update dates (advance by 1 month from original)
            if (DateTime.TryParse(groupToDuplicate.StartDate, out var startDate))
            {
                // This keeps the day of month instead of jumping to the 1st as AddMissionGroup
                // does. AddMonths clamps the day, so 01/31/2025 becomes 02/28/2025. If the date
                // does not parse, the clone keeps the start date from the copied plan group.
                newGroup.StartDate = startDate.AddMonths(1).ToString("MM/dd/yyyy");
            }

            // Recalculate segment counts for the new duplicated group
            newGroup.RecalculateSegmentCounts();

            MissionGroups.Add(newGroup);
            OnPropertyChanged("MissionGroups");
        }

        [RelayCommand]
        private void MoveMissionGroupUp(MissionGroupViewModel group)
        {
            if (group == null || MissionGroups.Count <= 1) return;
            int index = MissionGroups.IndexOf(group);
            // Returns for the first group (0) and for a group not in the list (-1).
            if (index <= 0) return;

            MissionGroups.RemoveAt(index);
            MissionGroups.Insert(index - 1, group);
            for (int i = 0; i < MissionGroups.Count; i++)
            {
                MissionGroups[i].GroupNumber = i + 1;
                MissionGroups[i].HeaderText = $"Mission Group {i + 1}";
            }
            OnPropertyChanged(nameof(MissionGroups));
        }

        [RelayCommand]
        private void MoveMissionGroupDown(MissionGroupViewModel group)
        {
            if (group == null || MissionGroups.Count <= 1) return;
            int index = MissionGroups.IndexOf(group);
            // Returns for the last group and for a group not in the list (-1).
            if (index < 0 || index >= MissionGroups.Count - 1) return;

            MissionGroups.RemoveAt(index);
            MissionGroups.Insert(index + 1, group);
            for (int i = 0; i < MissionGroups.Count; i++)
            {
                MissionGroups[i].GroupNumber = i + 1;
                MissionGroups[i].HeaderText = $"Mission Group {i + 1}";
            }
            OnPropertyChanged(nameof(MissionGroups));
        }

        [RelayCommand]
        private void BrowseFileOutput()
        {
            // Use current FileOutput as initial path if available, otherwise default to root
            var initialPath = FileOutput ?? "C:\\";

            var selected = Helpers.FolderBrowserHelper.BrowseForFolder(
                System.Windows.Application.Current.MainWindow,
                "Please select a location for the Mission File System output",
                initialPath);

            // A cancelled dialog returns empty, and the previous path is kept.
            if (!string.IsNullOrEmpty(selected))
            {
                FileOutput = selected;
            }
        }

        private void ShowEquipType()
        {
            // Show/hide UI based on selected Equipment
            if (EquipmentProfile == null)
            {
                L3HRTXVisible = true;
                DailySetVisible = true;
                KS0Visible = false;
                return;
            }

            // Only Id 1 shows KS0. An Id other than 0, 1 or 2 leaves the three flags as they were.
            switch (EquipmentProfile.Id)
            {
                case 0:
                    L3HRTXVisible = true;
                    DailySetVisible = true;
                    KS0Visible = false;
                    break;
                case 1:
                    L3HRTXVisible = true;
                    DailySetVisible = true;
                    KS0Visible = true;
                    break;
                case 2:
                    L3HRTXVisible = true;
                    DailySetVisible = true;
                    KS0Visible = false;
                    break;
            }

            // Update KS0 visibility for all mission groups
            foreach (var group in MissionGroups)
            {
                // The per-group flags are keyed on the profile Name, not on the Id used in the
                // switch above.
                group.IsKS0Visible = EquipmentProfile?.Name == "Collins/Raytheon";
                group.IsANPRC161SpecificVisible = EquipmentProfile?.Name == "AN/PRC-161";
                group.WKEKLabel = EquipmentProfile?.Name == "AN/PRC-161" ? "KEK:" : "WKEK / WBKEK:";
            }
        }

        private void MissionGroups_CollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Revalidate logic if groups added/removed
            RevalidateExecuteEnabled();
        }

        /// <summary>
        /// Updates the KS-0 panel visibility and the WKEK label of all mission groups
        /// according to the current equipment profile.
        /// </summary>
        private void RefreshKS0VisibilityForAllGroups()
        {
            bool showKS0Panel = EquipmentProfile?.Name == "Collins/Raytheon";
            string wkekLabel = EquipmentProfile?.Name == "AN/PRC-161" ? "KEK:" : "WKEK / WBKEK:";
            
            foreach (var group in MissionGroups)
            {
                group.IsKS0Visible = showKS0Panel;
                group.WKEKLabel = wkekLabel;
            }
        }

        private static byte[] ExtractKeyMaterialBytes(string encryptedKey)
        {
            // Null or empty input gives an empty array, not null.
            if (string.IsNullOrEmpty(encryptedKey)) return Array.Empty<byte>();
            try
            {
                var keyBytes = Convert.FromBase64String(encryptedKey);
                if (keyBytes.Length == 96)
                {
                    // A 96-byte decoded value yields only the 48 bytes at offsets 32 through 79,
                    // and the last 16 are dropped. Any other length is returned whole.
                    return keyBytes.Skip(32).Take(48).ToArray();
                }
                return keyBytes;
            }
            catch
            {
                // Input that is not valid Base64 yields an empty array rather than an exception,
                // the same result as null or empty input.
                return Array.Empty<byte>();
            }
        }
    }
}
