/*
 * Backs the mission-plan screen's three commands: saving the plan to the database, exporting it to
 * files, and sending it key by key to a loader over LoadExeService. Export and send share one
 * gate, RunPreExportValidation, which runs MissionValidationService over MissionGroups and either
 * blocks, asks the user, or passes silently. Both then recalculate segment counts and call
 * CDcreateFromMissionGroups before writing or sending. The send path writes into a per-run temp
 * folder by pointing FileOutput there. It then walks every group through a profile-specific list
 * of key steps, pausing after MKEK until a completion source in _mkekLoadContinuers is set.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Newtonsoft.Json;
using ReceivedKeyProcessorApp.Core.Contracts;
using ReceivedKeyProcessorApp.Core.Models;
using ReceivedKeyProcessorApp.Dialogs;
using ReceivedKeyProcessorApp.Domain.Models;
using ReceivedKeyProcessorApp.Services;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace ReceivedKeyProcessorApp.ViewModels
{
    public partial class MissionPlanViewModel : ObservableObject
    {
        /// <summary>
        /// Gate used by export and send; the action text is spliced into every message, so "export"
        /// yields "export is blocked until...". It returns true with no dialog when there are no
        /// findings. It returns false after an error box when any finding is blocking, and
        /// otherwise returns the user's Yes/No answer on the advisory list.
        /// </summary>
        private bool RunPreExportValidation(string action)
        {
            var findings = MissionValidationService.Validate(MissionGroups);
            if (findings.Count == 0)
            {
                LogDebug($"[RunPreExportValidation] No findings for {action}");
                return true;
            }

            // Findings are split once so both dialogs and both log lines work from the same two
            // lists.
            var blocking = findings.Where(f => f.IsBlocking).ToList();
            var advisory = findings.Where(f => !f.IsBlocking).ToList();

            // Any single blocking finding decides the result, whatever the advisory findings say.
            // For example, 1 blocking and 2 advisory findings give an error box that lists the
            // blocking one, then both advisory ones under "Also note", and the method returns
            // false without asking.
            if (blocking.Count > 0)
            {
                var message = action + " is blocked until the following conflicts are resolved:" + Environment.NewLine + Environment.NewLine;
                message += string.Join(Environment.NewLine + Environment.NewLine, blocking.Select(f => "• " + f.Message));
                message += Environment.NewLine + Environment.NewLine + "Fix the affected mission groups (Start Date, CVLL, or editions) and try again.";
                // Advisory findings are only appended for information here; the user gets no
                // choice to continue when something blocks.
                if (advisory.Count > 0)
                {
                    message += Environment.NewLine + Environment.NewLine + "Also note:" + Environment.NewLine + string.Join(Environment.NewLine, advisory.Select(f => "• " + f.Message));
                }
                LogDebug($"[RunPreExportValidation] {blocking.Count} blocking finding(s) for {action}: {string.Join(" | ", blocking.Select(f => f.Message))}");
                MessageBox.Show(message, "Mission Validation Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }

            // Only advisory findings remain — ask for confirmation.
            var advisoryMessage = "The following issues were found in the mission plan:" + Environment.NewLine + Environment.NewLine;
            advisoryMessage += string.Join(Environment.NewLine + Environment.NewLine, advisory.Select(f => "• " + f.Message));
            advisoryMessage += Environment.NewLine + Environment.NewLine + "Continue with " + action + " anyway?";
            LogDebug($"[RunPreExportValidation] {advisory.Count} advisory finding(s) for {action}: {string.Join(" | ", advisory.Select(f => f.Message))}");
            // Closing the box or pressing No both count as refusal, since only
            // MessageBoxResult.Yes returns true.
            var result = MessageBox.Show(advisoryMessage, "Mission Validation Warning", MessageBoxButton.YesNo, MessageBoxImage.Warning);
            return result == MessageBoxResult.Yes;
        }

        /// <summary>
        /// Validates that segment keys contain non-empty, non-null decodable Base64 values.
        /// </summary>
        private List<string> ValidateSegmentKeys(IEnumerable<Segment> segments, string keyType)
        {
            // Collects one message per faulty segment rather than stopping at the first, so an
            // empty result means every segment passed. The continue after the null/empty check
            // keeps a segment from being reported twice.
            var problems = new List<string>();

            foreach (var segment in segments)
            {
                if (string.IsNullOrEmpty(segment.EncryptedKey))
                {
                    problems.Add($"{keyType} Segment {segment.Number} (SegmentId={segment.SegmentId}): EncryptedKey is null or empty");
                    continue;
                }

                try
                {
                    // Convert.FromBase64String skips whitespace, so a key of only spaces passes
                    // the empty check but decodes to 0 bytes and is caught by the length test
                    // below.
                    var bytes = Convert.FromBase64String(segment.EncryptedKey);
                    if (bytes.Length == 0)
                    {
                        problems.Add($"{keyType} Segment {segment.Number} (SegmentId={segment.SegmentId}): EncryptedKey decodes to 0 bytes");
                    }
                }
                catch (FormatException)
                {
                    // Malformed Base64 throws FormatException, which is turned into a message
                    // instead of ending the loop.
                    problems.Add($"{keyType} Segment {segment.Number} (SegmentId={segment.SegmentId}): EncryptedKey is not valid Base64");
                }
            }

            return problems;
        }



        /// <summary>
        /// Despite the name, this command saves the current editor state to the database and then
        /// reselects it from a fresh reload. Only duplicate-group findings stop the save; other
        /// validation findings are not consulted here. Dates are recalculated from editions before
        /// the name check, so they are refreshed even when the save is then refused.
        /// </summary>
        [RelayCommand(CanExecute = nameof(AllowedToExecute))]
        private async Task MissionPlanImport()
        {
            LogDebug("[MissionPlanImport] Starting save...");
            LogDebug($"[MissionPlanImport] SelectedMissionPlan: {SelectedMissionPlan?.MissionName ?? "null"}");
            LogDebug($"[MissionPlanImport] MissionName: {MissionName ?? "null"}");
            LogDebug($"[MissionPlanImport] Description: {Description ?? "null"}");
            LogDebug($"[MissionPlanImport] EquipmentProfile: {EquipmentProfile?.Name ?? "null"}");
            LogDebug($"[MissionPlanImport] MissionGroups count: {MissionGroups?.Count ?? 0}");

            // Whether a plan is selected only chooses the log text and the status wording; both
            // branches below call the same database method with the same arguments.
            bool isEditingExisting = SelectedMissionPlan != null;
            LogDebug($"[MissionPlanImport] Is editing existing plan: {isEditingExisting}");

            // Runs the full validation but keeps only the DuplicateGroups check, so conflicts that
            // would block an export do not block a save.
            var duplicateFindings = MissionValidationService.Validate(MissionGroups)
                .Where(f => f.Check == MissionValidationCheck.DuplicateGroups)
                .ToList();
            if (duplicateFindings.Count > 0)
            {
                LogDebug("[MissionPlanImport] Duplicate groups detected");
                MessageBox.Show("Cannot save: the following mission groups have identical information:" + Environment.NewLine + Environment.NewLine + string.Join(Environment.NewLine, duplicateFindings.Select(f => "• " + f.Message)), "Validation Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            LogDebug("[MissionPlanImport] Calculating dates from editions...");
            // A null MissionGroups is replaced by an empty collection here and in the later loops,
            // so the loops simply do nothing instead of throwing.
            foreach (var group in MissionGroups ?? new ObservableCollection<MissionGroupViewModel>())
            {
                group.CalculateDatesFromEditions();
            }

            try
            {
                // Read current profile name
                string profileName = EquipmentProfile?.Name ?? "";
                // An empty string is stored as the profile name when no equipment profile is set.
                LogDebug($"[MissionPlanImport] Profile name: {profileName}");

                // Capture values before any dialogs to avoid state issues
                string dialogMissionName = MissionName;
                string dialogDescription = Description;

                if (string.IsNullOrWhiteSpace(dialogMissionName))
                {
                    LogDebug("[MissionPlanImport] Mission name is empty");
                    MessageBox.Show(
                        "Please enter a mission name.",
                        "Validation Error",
                        MessageBoxButton.OK,
                        MessageBoxImage.Warning);
                    return;
                }

                // Save to database
                if (isEditingExisting)
                {
                    LogDebug($"[MissionPlanImport] Updating existing mission: {dialogMissionName}");
                    ReceivedKeyProcessorApp.Services.SerializeService.InsertMissionIntoDatabase(
                        dialogMissionName,
                        dialogDescription ?? "",
                        MissionGroups ?? new ObservableCollection<MissionGroupViewModel>(),
                        profileName);

                    ExportStatus = $"Mission '{dialogMissionName}' updated successfully.";
                }
                else
                {
                    LogDebug($"[MissionPlanImport] Saving new mission: {dialogMissionName}");
                    ReceivedKeyProcessorApp.Services.SerializeService.InsertMissionIntoDatabase(
                        dialogMissionName,
                        dialogDescription ?? "",
                        MissionGroups ?? new ObservableCollection<MissionGroupViewModel>(),
                        profileName);

                    ExportStatus = $"Mission '{dialogMissionName}' saved successfully.";
                }


                await TaskWaiting();

                // Reload saved missions from database and update the collection
                // This ensures UI sees the newly saved item
                LogDebug($"[MissionPlanImport] Reloading mission plans from database...");
                // The collection is replaced rather than edited in place, and the explicit
                // OnPropertyChanged notifies bindings of the new instance.
                MissionPlanNames = new ObservableCollection<MissionPlan>(ReceivedKeyProcessorApp.Services.SerializeService.RetrieveMissionsFromDatabase());
                OnPropertyChanged(nameof(MissionPlanNames));


                // Select the newly saved mission by name
                var savedMission = MissionPlanNames.FirstOrDefault(p => p.MissionName == dialogMissionName);
                if (savedMission != null)
                {
                    SelectedMissionPlan = savedMission;
                    LogDebug($"[MissionPlanImport] Selected mission plan updated to: {dialogMissionName}");
                }
                else
                {
                    LogDebug($"[MissionPlanImport] Could not find updated plan: {dialogMissionName}");
                }

            }
            catch (Exception ex)
            {
                // Failures are logged twice, to the local debug log and the global handler, and
                // then shown with the stack trace.
                LogDebug($"[MissionPlanImport] Error saving mission plan", ex);
                GlobalExceptionHandler.LogException("MissionPlanImport - Error saving mission plan", ex);
                MessageBox.Show(
                    "Error: " + ex.Message + "\n\nStack Trace:\n" + ex.StackTrace,
                    "Error",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
        }



        /// <summary>
        /// Exports the plan to files. It resolves a mission name, runs the shared validation, warns
        /// about editions lacking effective dates and recalculates segment counts. It then shows a
        /// per-group summary, writes the files via CDcreateFromMissionGroups and writes the SDA
        /// manifest. Every early return leaves ExportStatus unchanged.
        /// </summary>
        [RelayCommand(CanExecute = nameof(AllowedToExecute))]
        private async Task MissionPlanExport()
        {
            LogDebug("[MissionPlanExport] Starting export...");
            LogDebug($"[MissionPlanExport] SelectedMissionPlan: {SelectedMissionPlan?.MissionName ?? "null"}");
            LogDebug($"[MissionPlanExport] MissionName: {MissionName ?? "null"}");
            LogDebug($"[MissionPlanExport] FileOutput: {FileOutput ?? "null"}");
            LogDebug($"[MissionPlanExport] EquipmentProfile: {EquipmentProfile?.Name ?? "null"}");
            LogDebug($"[MissionPlanExport] MissionGroups count: {MissionGroups?.Count ?? 0}");

            try
            {
                // Auto-populate mission name from SelectedMissionPlan if not already set
                string missionName = MissionName ?? "";
                string description = Description ?? "";
                // An empty editor name is filled from the selected plan and written back to
                // MissionName and Description, so later steps that read those properties see the
                // same values.
                if (string.IsNullOrWhiteSpace(missionName) && SelectedMissionPlan != null)
                {
                    missionName = SelectedMissionPlan.MissionName;
                    description = SelectedMissionPlan.Description ?? string.Empty;
                    MissionName = missionName;
                    Description = description;
                }

                // If still no mission name, show save dialog
                if (string.IsNullOrWhiteSpace(missionName))
                {
                    LogDebug("[MissionPlanExport] No mission name, prompting user...");
                    // The dialog is opened only when neither the editor nor the selection supplies
                    // a name; cancelling or leaving the name blank ends the export before any
                    // validation runs.
                    var saveDialog = new MissionPlanSaveDialog(missionName, description);
                    if (saveDialog.ShowDialog() != true)
                    {
                        LogDebug("[MissionPlanExport] User cancelled mission name dialog");
                        return;
                    }
                    missionName = saveDialog.MissionName;
                    if (string.IsNullOrWhiteSpace(missionName))
                    {
                        LogDebug("[MissionPlanExport] Mission name is empty after dialog");
                        MessageBox.Show(
                            "Please enter a mission name before exporting.",
                            "Validation Error",
                            MessageBoxButton.OK,
                            MessageBoxImage.Warning);
                        return;
                    }
                    MissionName = missionName;
                    Description = saveDialog.Description ?? string.Empty;
                    LogDebug($"[MissionPlanExport] Set mission name to: {missionName}");
                }
                else
                {
                    LogDebug($"[MissionPlanExport] Using existing mission name: {missionName}");
                }

                // Runs after the name is settled, so a blocked or declined export still leaves the
                // resolved name in MissionName.
                if (!RunPreExportValidation("export"))
                {
                    LogDebug("[MissionPlanExport] User cancelled export after validation warnings");
                    return;
                }

                // Check for missing effective dates and warn (non-blocking)
                var missingDateRows = new List<(int GroupNum, string Row)>();
                // Each missing row is paired with its group number so the warning can say where it
                // came from, e.g. "Group 2: <row>".
                foreach (var group in MissionGroups ?? new ObservableCollection<MissionGroupViewModel>())
                {
                    foreach (var missingRow in group.GetMissingEffectiveDates())
                    {
                        missingDateRows.Add((group.GroupNumber, missingRow));
                    }
                }

                if (missingDateRows.Count > 0)
                {
                    var warningMsg = new System.Text.StringBuilder();
                    warningMsg.AppendLine("The following editions have no Effective Date in the database:");
                    warningMsg.AppendLine();
                    foreach (var (groupNum, row) in missingDateRows)
                    {
                        warningMsg.AppendLine($"  Group {groupNum}: {row}");
                    }
                    warningMsg.AppendLine();
                    warningMsg.AppendLine("Effective dates will be derived from the mission group start date:");
                    warningMsg.AppendLine("  • BTEK: supersession monthly, cryptoperiod daily");
                    warningMsg.AppendLine("  • WKEK/WBKEK/KS0: supersession monthly, cryptoperiod monthly");
                    warningMsg.AppendLine();
                    warningMsg.AppendLine("Export will continue using the start date values.");

                    // This warning only offers OK, so it never stops the export; the listed
                    // editions fall back to dates derived from the group start date.
                    MessageBox.Show(
                        warningMsg.ToString(),
                        "Missing Effective Dates",
                        MessageBoxButton.OK,
                        MessageBoxImage.Warning);
                }

                // Recalculate segment counts for all groups to ensure accuracy
                foreach (var group in MissionGroups ?? new ObservableCollection<MissionGroupViewModel>())
                {
                    group.RecalculateSegmentCounts();
                }

                // Build debug info to see state before export
                string debugInfo = "Mission Export Debug Info:\n\n";
                foreach (var group in MissionGroups ?? new ObservableCollection<MissionGroupViewModel>())
                {
                    debugInfo += $"Group {group.GroupNumber}:\n";
                    debugInfo += $"  BTEK: {group.BTEKEdition?.EditionName ?? "None"}, SegmentCount={group.BTEKSegmentCount}\n";
                    debugInfo += $"  WKEK: {group.WKEKEdition?.EditionName ?? "None"}, SegmentCount={group.WKEKSegmentCount}\n";
                    debugInfo += $"  KS0: {group.KS0Edition?.EditionName ?? "None"}\n";
                    debugInfo += $"  StartDate: {group.StartDate}\n\n";
                }

                // Show debug info
                MessageBox.Show(debugInfo, "Debug Info", MessageBoxButton.OK, MessageBoxImage.Information);

                // Create CD files
                LogDebug("[MissionPlanExport] Calling CDcreateFromMissionGroups...");
                // The files are written to the location in FileOutput before the manifest is
                // generated.
                CDcreateFromMissionGroups();

                // Generate and write SDA manifest
                LogDebug("[MissionPlanExport] Generating SDA manifest...");
                await GenerateSdaManifestAsync();

                await TaskWaiting();

                ExportStatus = "Export completed successfully.";
                LogDebug("[MissionPlanExport] Export completed successfully");
            }
            catch (Exception ex)
            {
                LogDebug("[MissionPlanExport] Error during export", ex);
                GlobalExceptionHandler.LogException("MissionPlanExport - Error during export", ex);
                MessageBox.Show(
                    "Error during export: " + ex.Message + "\n\nStack Trace:\n" + ex.StackTrace,
                    "Error",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
        }




        /// <summary>
        /// Sends the plan to the loader group by group. It writes the files into a fresh temp
        /// folder, replays each group through the load sequence chosen by equipment profile, and
        /// then restores FileOutput and deletes the folder whatever the outcome. Unlike the other
        /// commands, its error box omits the stack trace.
        /// </summary>
        [RelayCommand(CanExecute = nameof(AllowedToExecute))]
        private async Task SendMissionToUPhil()
        {
            LogDebug("[SendMissionToUPhil] Starting UPhil send...");

            try
            {
                // Validate mission
                if (string.IsNullOrWhiteSpace(MissionName) && SelectedMissionPlan == null)
                {
                    MessageBox.Show(
                        "Please enter a mission name or select a saved mission first.",
                        "Validation Error",
                        MessageBoxButton.OK,
                        MessageBoxImage.Warning);
                    return;
                }

                if (!RunPreExportValidation("UPhil send"))
                {
                    LogDebug("[SendMissionToUPhil] User cancelled UPhil send after validation warnings");
                    return;
                }

                // Recalculate segment counts for all groups
                foreach (var group in MissionGroups)
                {
                    group.RecalculateSegmentCounts();
                }

                // Read the profile name
                string profileName = EquipmentProfile?.Name ?? "L3Harris";

                /* Determine load sequence based on profile */
                if (!_loadSequences.TryGetValue(profileName, out var sequence))
                {
                    LogDebug($"[SendMissionToUPhil] Unknown profile '{profileName}', defaulting to L3Harris sequence");
                    sequence = _loadSequences["L3Harris"];
                }

                // Create temp directory for export (will be deleted after send)
                string tempBaseDir = Path.Combine(Path.GetTempPath(), "ReceivedKeyProcessorApp", "UPhil_Send", Guid.NewGuid().ToString());

                // Store and temporarily override the original FileOutput
                string originalFileOutput = FileOutput;

                // FileOutput is pointed at the same temp folder the step methods read from, for
                // the length of the send; the finally block puts the previous value back even when
                // a step throws.
                FileOutput = tempBaseDir;

                try
                {
                    // Create CD files once before send loop
                    LogDebug($"[SendMissionToUPhil] Exporting to temp directory: {tempBaseDir}");
                    CDcreateFromMissionGroups();

                    // Send each mission group in sequence
                    _mkekLoadContinuers = new ConcurrentDictionary<MissionGroupViewModel, TaskCompletionSource<bool>>();

                    var progress = new Progress<string>(msg =>
                    {
                        LogDebug($"[SendMissionToUPhil] {msg}");
                    });
                    // This source is local to the send, so the checks in the loop and in the steps
                    // see only its token.
                    var cancelTokenSource = new System.Threading.CancellationTokenSource();

                    // Groups go strictly in collection order, and each one finishes its whole
                    // sequence, including any MKEK pause, before the next begins.
                    for (int i = 0; i < MissionGroups.Count; i++)
                    {
                        if (cancelTokenSource.IsCancellationRequested)
                        {
                            LogDebug("[SendMissionToUPhil] Cancelled by user");
                            break;
                        }

                        var group = MissionGroups[i];
                        LogDebug($"[SendMissionToUPhil] Sending group {group.GroupNumber}...");

                        await SendGroupInSequenceAsync(group, tempBaseDir, sequence, progress, cancelTokenSource.Token);
                    }

                    // Step methods report per-file failures in their own boxes and return
                    // normally, so this message still appears after such a failure.
                    MessageBox.Show(
                        "UPhil send completed successfully!",
                        "Send Complete",
                        MessageBoxButton.OK,
                        MessageBoxImage.Information);
                }
                finally
                {
                    // Restore original FileOutput
                    FileOutput = originalFileOutput;

                    // Clean up temp directory and all its contents
                    try
                    {
                        // Cleanup errors are only logged, so a locked file in the temp folder
                        // cannot hide the send's own result or exception.
                        if (Directory.Exists(tempBaseDir))
                        {
                            Directory.Delete(tempBaseDir, recursive: true);
                        }
                    }
                    catch (Exception cleanupEx)
                    {
                        LogDebug($"[SendMissionToUPhil] Failed to clean up temp directory: {cleanupEx.Message}");
                    }
                }
            }
            catch (Exception ex)
            {
                LogDebug($"[SendMissionToUPhil] Error during UPhil send", ex);
                GlobalExceptionHandler.LogException("SendMissionToUPhil - Error during UPhil send", ex);
                MessageBox.Show(
                    $"Error during UPhil send: {ex.Message}",
                    "Error",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Runs one group through the profile's ordered step names; a step whose edition is not
        /// selected is skipped with a log line, and step names not matched by the switch are
        /// ignored. The MKEK step holds the sequence until the group's completion source is set.
        /// </summary>
        private async Task SendGroupInSequenceAsync(MissionGroupViewModel group, string baseDir, List<string> sequence, IProgress<string> progress, System.Threading.CancellationToken cancelToken)
        {
            var loadService = new LoadExeService();
            // Read again here because the WKEK-family directory depends on the profile name, not
            // on the step name.
            string profileName = EquipmentProfile?.Name ?? "L3Harris";

            foreach (var step in sequence)
            {
                if (cancelToken.IsCancellationRequested)
                    return;

                switch (step)
                {
                    case "MKEK":
                        if (group.MKEKEdition == null)
                        {
                            LogDebug($"[SendGroupInSequence] Skipping MKEK - not selected for group {group.GroupNumber}");
                            // Inside the switch, continue moves to the next step in the sequence,
                            // the same as break would at this point.
                            continue;
                        }

                        await SendKeyStepAsync(loadService, group, baseDir, "MKEK", progress, cancelToken);

                        // Pause here - wait for manual Continue button click per group
                        var mkekTcs = new TaskCompletionSource<bool>();
                        _mkekLoadContinuers.TryAdd(group, mkekTcs);
                        group.MKEKStatusText = "Loaded - Waiting for radio initialization...";
                        LogDebug($"[SendGroupInSequence] Waiting for manual MKEK continue for group {group.GroupNumber}");
                        // Nothing after this runs for the group, and no later group starts, until
                        // this task completes.
                        await mkekTcs.Task;
                        break;

                    case "BTEK":
                        await SendKeyStepAsync(loadService, group, baseDir, "BTEK", progress, cancelToken);
                        break;

                    case "WKEK":
                    case "KEK":  // AN/PRC uses KEK instead of WKEK
                    case "WBKEK":  // Collins uses WBKEK instead of WKEK
                        // All three spellings of the wrapping-key step read the same folder chosen
                        // by profile: one profile uses KEK, another WBKEK, and every other profile
                        // WKEK.
                        var keyDir = profileName == "AN/PRC-161" ? "KEK" : (profileName == "Collins/Raytheon" ? "WBKEK" : "WKEK");
                        await SendWKEKStepAsync(loadService, group, baseDir, keyDir, progress, cancelToken);
                        break;

                    case "KS0":
                        // KS0 needs both visibility and a selected edition; either missing skips
                        // it.
                        if (!group.IsKS0Visible || group.KS0Edition == null)
                        {
                            LogDebug($"[SendGroupInSequence] Skipping KS0 - not visible or not selected for group {group.GroupNumber}");
                            continue;
                        }
                        await SendKeyStepAsync(loadService, group, baseDir, "KS0", progress, cancelToken);
                        break;

                    case "EFEK":
                        if (group.EFEKEdition == null)
                        {
                            LogDebug($"[SendGroupInSequence] Skipping EFEK - not selected for group {group.GroupNumber}");
                            continue;
                        }
                        await SendKeyStepAsync(loadService, group, baseDir, "EFEK", progress, cancelToken);
                        break;

                    case "GPS":
                        if (group.GPSEdition == null)
                        {
                            LogDebug($"[SendGroupInSequence] Skipping GPS - not selected for group {group.GroupNumber}");
                            continue;
                        }
                        await SendGPSStepAsync(loadService, group, baseDir, progress, cancelToken);
                        break;
                }
            }
        }

        /// <summary>
        /// Sends every key file for one key type from baseDir/mission/keyType over the non-RS-232
        /// path with an FDU prepended. For example, mission "Alpha Run" and BTEK read from
        /// baseDir\Alpha_Run\BTEK. A missing folder is only logged, and the first failed file stops
        /// this key type with an error box.
        /// </summary>
        private async Task SendKeyStepAsync(LoadExeService loadService, MissionGroupViewModel group, string baseDir, string keyType, IProgress<string> progress, System.Threading.CancellationToken cancelToken)
        {
            // Spaces become underscores in the folder name; with no parent view model the folder
            // is literally "Mission".
            string missionPath = group.ParentViewModel?.MissionName.Replace(" ", "_") ?? "Mission";
            string keyDir = Path.Combine(baseDir, missionPath, keyType);

            if (!Directory.Exists(keyDir))
            {
                LogDebug($"[SendKeyStep] Directory not found: {keyDir}");
                return;
            }

            // Subfolders are included, only names ending in ".bin" or ".key" (case-sensitive) are
            // kept, and ordering by full path fixes the send order, e.g. "...\BTEK\01.bin" before
            // "...\BTEK\02.bin".
            var files = Directory.GetFiles(keyDir, "*", SearchOption.AllDirectories)
                .Where(f => f.EndsWith(".bin") || f.EndsWith(".key"))
                .OrderBy(f => f)
                .ToList();

            LogDebug($"[SendKeyStep] Found {files.Count} {keyType} files to send");

            foreach (var file in files)
            {
                if (cancelToken.IsCancellationRequested)
                    return;

                // Every non-GPS key file uses these same settings; only the file path changes.
                var parameters = new LoadExeParameters
                {
                    FilePath = file,
                    UseRS232 = false,
                    PrependFdu = true,
                    DiscreteFdu = true,
                    LineTerminationEnabled = true,
                    WakeupSeconds = "5",
                    DebugPrint = false,
                    ActivityDescription = "Mission Plan Send"
                };

                progress?.Report($"Sending {keyType}: {Path.GetFileName(file)}");
                var result = await loadService.ExecuteAsync(parameters, progress, cancelToken);

                if (!result.Success)
                {
                    LogDebug($"[SendKeyStep] Failed to send {file}: {result.Error}");
                    MessageBox.Show(
                        $"Failed to send {keyType} file '{Path.GetFileName(file)}': {result.Error}",
                        "Send Error",
                        MessageBoxButton.OK,
                        MessageBoxImage.Error);
                    // Returning here ends only this key type; the caller goes on with the next
                    // step of the sequence.
                    return;
                }

                LogDebug($"[SendKeyStep] Successfully sent {file}");
            }
        }

        /// <summary>
        /// Forwards to the common sender with the profile-chosen folder name as the key type, so
        /// those files are read and sent exactly like any other key type.
        /// </summary>
        private async Task SendWKEKStepAsync(LoadExeService loadService, MissionGroupViewModel group, string baseDir, string keyDir, IProgress<string> progress, System.Threading.CancellationToken cancelToken)
        {
            await SendKeyStepAsync(loadService, group, baseDir, keyDir, progress, cancelToken);
        }

        /// <summary>
        /// Same folder walk and stop-on-first-failure rule as SendKeyStepAsync, but reads the GPS
        /// folder and sends over RS-232. These files go at a fixed 9600 baud with no FDU prepended.
        /// </summary>
        private async Task SendGPSStepAsync(LoadExeService loadService, MissionGroupViewModel group, string baseDir, IProgress<string> progress, System.Threading.CancellationToken cancelToken)
        {
            string missionPath = group.ParentViewModel?.MissionName.Replace(" ", "_") ?? "Mission";
            string gpsDir = Path.Combine(baseDir, missionPath, "GPS");

            if (!Directory.Exists(gpsDir))
            {
                LogDebug($"[SendGPSStep] Directory not found: {gpsDir}");
                return;
            }

            var files = Directory.GetFiles(gpsDir, "*", SearchOption.AllDirectories)
                .Where(f => f.EndsWith(".bin") || f.EndsWith(".key"))
                .OrderBy(f => f)
                .ToList();

            LogDebug($"[SendGPSStep] Found {files.Count} GPS files to send via RS-232");

            foreach (var file in files)
            {
                if (cancelToken.IsCancellationRequested)
                    return;

                // These settings differ from the other key types only in the RS-232 flag, the baud
                // rate, the FDU prefix and the activity text.
                var parameters = new LoadExeParameters
                {
                    FilePath = file,
                    UseRS232 = true,
                    BaudRate = 9600,  // GPS always uses 9600 baud
                    PrependFdu = false,
                    DiscreteFdu = true,
                    LineTerminationEnabled = true,
                    WakeupSeconds = "5",
                    DebugPrint = false,
                    ActivityDescription = "Mission Plan GPS Send"
                };

                progress?.Report($"Sending GPS: {Path.GetFileName(file)}");
                var result = await loadService.ExecuteAsync(parameters, progress, cancelToken);

                if (!result.Success)
                {
                    LogDebug($"[SendGPSStep] Failed to send {file}: {result.Error}");
                    MessageBox.Show(
                        $"Failed to send GPS file '{Path.GetFileName(file)}': {result.Error}",
                        "Send Error",
                        MessageBoxButton.OK,
                        MessageBoxImage.Error);
                    // As with the other steps, this failure is not passed up, so the remaining
                    // steps and groups still run.
                    return;
                }

                LogDebug($"[SendGPSStep] Successfully sent {file}");
            }
        }

    }
}
