/*
 * Builds per-key-type output files for one equipment profile and handles several mission-form
 * tasks: date checks, dropdown lists, loading a saved mission and deciding when execution is
 * allowed. ProcessANPRC161Keys reads each selected edition's segments through SerializeService and
 * writes one binary file per segment under a folder tree rooted at the given base directory.
 * UpdateMissionUI rebuilds MissionGroups from a stored mission, or falls back to
 * InitializeNewMission. RevalidateExecuteEnabled combines AllowedToExecute with the
 * duplicate-identity findings from MissionValidationService, and refreshes command state and
 * per-group warnings. OnMKEKLoaded completes a pending wait that was registered per group in
 * _mkekLoadContinuers.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Win32;
using ReceivedKeyProcessorApp.Core.Contracts;
using ReceivedKeyProcessorApp.Core.Models;
using ReceivedKeyProcessorApp.Domain.Models;
using ReceivedKeyProcessorApp.Services;
using ReceivedKeyProcessorApp.Views;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Application = System.Windows.Application;
using AsyncRelayCommand = CommunityToolkit.Mvvm.Input.AsyncRelayCommand;
using IRelayCommand = CommunityToolkit.Mvvm.Input.IRelayCommand;
using Clipboard = System.Windows.Clipboard;
using ContextMenu = System.Windows.Controls.ContextMenu;
using ListBox = System.Windows.Controls.ListBox;
using MenuItem = System.Windows.Controls.MenuItem;
using Segment = ReceivedKeyProcessorApp.Domain.Models.Segment;
using Edition = ReceivedKeyProcessorApp.Domain.Models.Edition;
using ShortTitle = ReceivedKeyProcessorApp.Domain.Models.ShortTitle;

namespace ReceivedKeyProcessorApp.ViewModels
{
    public partial class MissionPlanViewModel : ObservableObject
    {
        #region ANPRC161_Helper

        /// <summary>
        /// Returns how many segment files were written across the MKEK, EFEK and GPS sections, or 0
        /// when the profile name is not the single one accepted. Each section sits in its own
        /// try/catch, so a failure stops only that section. Files already written in that section
        /// stay on disk and stay counted, and the other sections still run. groupManifest is not
        /// read or assigned here.
        /// </summary>
        private int ProcessANPRC161Keys(MissionGroupViewModel group, DirectoryInfo baseDir, ref KeysManifest groupManifest)
        {
            // Running total that all three sections add to; it is the method's return value.
            int anprc161FilesCreated = 0;

            
            // With no EquipmentProfile, the fallback name never equals the accepted one, so the
            // method returns 0 without writing anything.
            var equipmentName = EquipmentProfile?.Name ?? "L3Harris";
            if (equipmentName != "AN/PRC-161")
            {
                return 0; // Not ANPRC161, return early
            }

            // Get mission start date
            DateTime missionStartDate = DateTime.Now;
            // A blank or unparsable group start date leaves the current local time as the start
            // date passed to StructTransfer.
            if (!string.IsNullOrEmpty(group.StartDate) && DateTime.TryParse(group.StartDate, out var parsedDate))
            {
                missionStartDate = parsedDate;
            }

            // Process MKEK
            if (group.MKEKEdition != null)
            {
                try
                {
                    LogDebug("[ProcessANPRC161Keys] Processing MKEK...");
                    // Spaces become underscores and a missing short title becomes "Unknown", so
                    // the path is baseDir\MKEK\<title>\<edition>\. CreateSubdirectory builds each
                    // level if it does not already exist.
                    var safeName = (group.MKEKShortTitle?.NationalShortTitle ?? "Unknown").Replace(" ", "_");
                    var mkekBaseDir = new DirectoryInfo(System.IO.Path.Combine(baseDir.ToString(), "MKEK\\"));
                    mkekBaseDir.CreateSubdirectory(safeName);
                    var mkekShortNameDir = new DirectoryInfo(System.IO.Path.Combine(mkekBaseDir.ToString(), safeName + "\\"));
                    mkekShortNameDir.CreateSubdirectory(group.MKEKEdition.EditionName);
                    var mkekOutDir = new DirectoryInfo(System.IO.Path.Combine(mkekShortNameDir.ToString(), group.MKEKEdition.EditionName));

                    // Each database segment is copied field by field into a new Segment, so the
                    // loop below works on these copies.
                    var segments = new ObservableCollection<Segment>(
                        SerializeService.RetrieveSelectSegmentsFromDatabase(group.MKEKEdition.EditionId)
                        .Select(s => new Segment
                        {
                            SegmentId = s.SegmentId,
                            SegmentName = s.SegmentName,
                            Number = s.Number,
                            TextID = s.TextID,
                            EncryptedKey = s.EncryptedKey,
                            EditionId = s.EditionId
                        })
                        .ToList());

                    foreach (var segment in segments)
                    {
                        // A segment with no stored key produces no file and does not add to the
                        // count.
                        if (string.IsNullOrEmpty(segment.EncryptedKey))
                        {
                            LogDebug($"[ProcessANPRC161Keys] Skipping MKEK segment {segment.Number} - EncryptedKey is null or empty");
                            continue;
                        }

                        // The auth block comes from StructTransfer, which takes the mission start
                        // date, the edition, the segment, the group and the encryption type name.
                        // A group with no encryption type falls back to "AES". MKEK passes 4 here
                        // and EFEK passes 5.
                        var authData = StructTransfer(missionStartDate, group.MKEKEdition, segment.Number, segment, 4, group, group.EncryptionType?.Name ?? "AES");
                        // EncryptedKey is Base64 text. Malformed text makes FromBase64String
                        // throw, which ends the whole MKEK section in the catch below.
                        var keyMaterial = Convert.FromBase64String(segment.EncryptedKey);
                        // D2 pads the segment number to at least two digits: 3 gives seg_03.bin,
                        // 12 gives seg_12.bin and 123 gives seg_123.bin.
                        var fileName = $"seg_{segment.Number:D2}.bin";
                        
                        // FileMode.Create replaces any file of the same name from an earlier run.
                        using (var fs = new FileStream(System.IO.Path.Combine(mkekOutDir.ToString(), fileName), FileMode.Create))
                        using (var writer = new BinaryWriter(fs))
                        {
                            // The optional 4-byte header is one type byte, the 0xB0 byte, then a
                            // 16-bit length written high byte first. The length counts the auth
                            // block plus the key material and leaves out the header itself.
                            if (PrependFDUHeader)
                            {
                                // The type byte is 0x02 when UseIssueFDU is set and 0x01
                                // otherwise.
                                byte fduType = UseIssueFDU ? (byte)0x02 : (byte)0x01;
                                byte sfi = 0xB0;
                                // For example, a 20-byte auth block and 32 bytes of key give 52
                                // (0x0034), which is written as 0x00 then 0x34.
                                ushort fduLen = (ushort)(authData.Length + keyMaterial.Length);
                                writer.Write(fduType);
                                writer.Write(sfi);
                                // On a little-endian host, GetBytes puts the low byte at index 0,
                                // so index 1 is written first to get big-endian order.
                                writer.Write(BitConverter.GetBytes(fduLen)[1]); // len MSB
                                writer.Write(BitConverter.GetBytes(fduLen)[0]); // len LSB
                            }
                            // The body is always the auth block followed by the key bytes, whether
                            // or not the header is present.
                            writer.Write(authData);
                            writer.Write(keyMaterial);
                        }
                        anprc161FilesCreated++;
                        // The logged size is the body length and does not include the 4 header
                        // bytes.
                        LogDebug($"[ProcessANPRC161Keys] Created MKEK file: {fileName}, size: {authData.Length + keyMaterial.Length} bytes");
                    }
                }
                catch (Exception mkekEx)
                {
                    // The exception is logged rather than rethrown, so callers see only a smaller
                    // file count.
                    LogDebug("[ProcessANPRC161Keys] Error in MKEK processing", mkekEx);
                }
            }

            // Process EFEK
            if (group.EFEKEdition != null)
            {
                // Same steps as the MKEK section, but under baseDir\EFEK\ with the EFEK short
                // title and edition.
                try
                {

                    LogDebug("[ProcessANPRC161Keys] Processing EFEK...");
                    var safeName = (group.EFEKShortTitle?.NationalShortTitle ?? "Unknown").Replace(" ", "_");
                    var efekBaseDir = new DirectoryInfo(System.IO.Path.Combine(baseDir.ToString(), "EFEK\\"));
                    efekBaseDir.CreateSubdirectory(safeName);
                    var efekShortNameDir = new DirectoryInfo(System.IO.Path.Combine(efekBaseDir.ToString(), safeName + "\\"));
                    efekShortNameDir.CreateSubdirectory(group.EFEKEdition.EditionName);
                    var efekOutDir = new DirectoryInfo(System.IO.Path.Combine(efekShortNameDir.ToString(), group.EFEKEdition.EditionName));

                    var segments = new ObservableCollection<Segment>(
                        SerializeService.RetrieveSelectSegmentsFromDatabase(group.EFEKEdition.EditionId)
                        .Select(s => new Segment
                        {
                            SegmentId = s.SegmentId,
                            SegmentName = s.SegmentName,
                            Number = s.Number,
                            TextID = s.TextID,
                            EncryptedKey = s.EncryptedKey,
                            EditionId = s.EditionId
                        })
                        .ToList());

                    foreach (var segment in segments)
                    {
                        if (string.IsNullOrEmpty(segment.EncryptedKey))
                        {
                            LogDebug($"[ProcessANPRC161Keys] Skipping EFEK segment {segment.Number} - EncryptedKey is null or empty");
                            continue;
                        }

                        // EFEK passes 5 to StructTransfer where MKEK passes 4; everything else in
                        // the file layout is identical.
                        var authData = StructTransfer(missionStartDate, group.EFEKEdition, segment.Number, segment, 5, group, group.EncryptionType?.Name ?? "AES");
                        var keyMaterial = Convert.FromBase64String(segment.EncryptedKey);
                        var fileName = $"seg_{segment.Number:D2}.bin";
                        
                        using (var fs = new FileStream(System.IO.Path.Combine(efekOutDir.ToString(), fileName), FileMode.Create))
                        using (var writer = new BinaryWriter(fs))
                        {
                            if (PrependFDUHeader)
                            {
                                byte fduType = UseIssueFDU ? (byte)0x02 : (byte)0x01;
                                byte sfi = 0xB0;
                                ushort fduLen = (ushort)(authData.Length + keyMaterial.Length);
                                writer.Write(fduType);
                                writer.Write(sfi);
                                writer.Write(BitConverter.GetBytes(fduLen)[1]); // len MSB
                                writer.Write(BitConverter.GetBytes(fduLen)[0]); // len LSB
                            }
                            writer.Write(authData);
                            writer.Write(keyMaterial);
                        }
                        anprc161FilesCreated++;
                        LogDebug($"[ProcessANPRC161Keys] Created EFEK file: {fileName}, size: {authData.Length + keyMaterial.Length} bytes");
                    }
                }
                catch (Exception efekEx)
                {
                    LogDebug("[ProcessANPRC161Keys] Error in EFEK processing", efekEx);
                }
            }

            // Process GPS
            if (group.GPSEdition != null)
            {
                // Builds the baseDir\GPS\ tree like the other sections. Each file here starts with
                // a 32-byte tag instead of a StructTransfer block, and no FDU header is ever
                // added.
                try
                {
                    LogDebug("[ProcessANPRC161Keys] Processing GPS...");
                    var safeName = (group.GPSShortTitle?.NationalShortTitle ?? "Unknown").Replace(" ", "_");
                    var gpsBaseDir = new DirectoryInfo(System.IO.Path.Combine(baseDir.ToString(), "GPS\\"));
                    gpsBaseDir.CreateSubdirectory(safeName);
                    var gpsShortNameDir = new DirectoryInfo(System.IO.Path.Combine(gpsBaseDir.ToString(), safeName + "\\"));
                    gpsShortNameDir.CreateSubdirectory(group.GPSEdition.EditionName);
                    var gpsOutDir = new DirectoryInfo(System.IO.Path.Combine(gpsShortNameDir.ToString(), group.GPSEdition.EditionName));

                    var segments = new ObservableCollection<Segment>(
                        SerializeService.RetrieveSelectSegmentsFromDatabase(group.GPSEdition.EditionId)
                        .Select(s => new Segment
                        {
                            SegmentId = s.SegmentId,
                            SegmentName = s.SegmentName,
                            Number = s.Number,
                            TextID = s.TextID,
                            EncryptedKey = s.EncryptedKey,
                            EditionId = s.EditionId
                        })
                        .ToList());

                    foreach (var segment in segments)
                    {
                        if (string.IsNullOrEmpty(segment.EncryptedKey))
                        {
                            LogDebug($"[ProcessANPRC161Keys] Skipping GPS segment {segment.Number} - EncryptedKey is null or empty");
                            continue;
                        }

                        // Use the first 32 bytes of the group's GPS tag data when available
                        byte[] ds100Tag;
                        // Group GPS data shorter than 32 bytes, or missing, is not used at all;
                        // the tag is generated from the segment instead.
                        if (group.GPSData != null && group.GPSData.Length >= 32)
                        {
                            // The range expression copies the first 32 bytes into a new array; any
                            // bytes past 32 are ignored.
                            ds100Tag = group.GPSData[..32];
                        }
                        else
                        {
                            // Fallback only
                            var fduService = new FDUExportService();
                            // A new FDUExportService is created for each segment that needs the
                            // fallback tag.
                            ds100Tag = fduService.CreateDS100Tag(segment);
                        }
                        var keyMaterial = Convert.FromBase64String(segment.EncryptedKey);
                        var fileName = $"seg_{segment.Number:D2}.bin";
                        
                        // The file is the tag followed directly by the decoded key bytes, with no
                        // length prefix.
                        using (var fs = new FileStream(System.IO.Path.Combine(gpsOutDir.ToString(), fileName), FileMode.Create))
                        using (var writer = new BinaryWriter(fs))
                        {
                            writer.Write(ds100Tag);
                            writer.Write(keyMaterial);
                        }
                        anprc161FilesCreated++;
                        LogDebug($"[ProcessANPRC161Keys] Created GPS file: {fileName}, size: {ds100Tag.Length + keyMaterial.Length} bytes");
                    }
                }
                catch (Exception gpsEx)
                {
                    LogDebug("[ProcessANPRC161Keys] Error in GPS processing", gpsEx);
                }
            }

            // The total covers all sections that ran, including files written before any section
            // failed.
            LogDebug($"[ProcessANPRC161Keys] Completed. AN/PRC-161 files created: {anprc161FilesCreated}");
            return anprc161FilesCreated;
        }


        #endregion

        #region Check Start and End Date
        /// <summary>
        /// Derives EndDate from StartDate and EditionMonth. If the result does not fall after the
        /// start, it warns and clears both dates.
        /// </summary>
        private void Check_StartEndDates()
        {
            // Only a non-empty StartDate is parsed; the else branch turns null into an empty
            // string for both fields.
            if (StartDate != "" && StartDate != null)
            {
                // Calculate this group's EndDate from StartDate + EditionMonth
                DateTime inputStartDate = DateTime.Parse(StartDate).Date;

                // Add the selected edition month to StartDate to obtain the EndDate, then subtract one day.
                DateTime endDate = inputStartDate.AddMonths(EditionMonth).AddDays(-1);

                // EndDate is assigned before the check below, so an invalid result is shown
                // briefly and then cleared. For example, a start on the 15th with EditionMonth 1
                // gives the 14th of the next month.
                EndDate = endDate.ToString("MM/dd/yyyy");

                // The end falls on or before the start when adding EditionMonth months and
                // subtracting a day does not move past the start, as with EditionMonth 0.
                if (endDate <= inputStartDate)
                {
                    System.Windows
              .MessageBox.Show("The Start Date cannot be the same date or come before the End Date",
              "Warning!", MessageBoxButton.OK, MessageBoxImage.Warning);

                    // Clearing StartDate as well makes the user pick the start again instead of
                    // keeping an invalid pair.
                    StartDate = string.Empty;
                    EndDate = string.Empty;
                    return;
                }

            }
            else if (StartDate == "" || StartDate == null)
            {
                // Clear dates
                StartDate = string.Empty;
                // Null and empty are both normalized to string.Empty here.
                EndDate = string.Empty;


            }
        }
        #endregion

        #region CVLL List 
        /// <summary>
        /// Appends 127 tags, "R001" through "R127", to CVLLTags. The D3 format zero-pads to three
        /// digits. The collection is not cleared first.
        /// </summary>
        private void CVLLDropdown()
        {
            // The loop starts at 1 and stops before 128, so no "R000" or "R128" entry is added.
            for (int i = 1; i < 128; i++)
            {
                CVLLTags.Add("R" + i.ToString("D3"));
            }
        }
        #endregion


        #region KeyType-Filtered Dropdown Collections

        /// <summary>
        /// Populates all short title and edition collections, filtered at the source by key type.
        /// This ensures each mission group's dropdown only shows valid options for that key type:
        /// - BTEK: Short titles with KeyType 6 editions
        /// - WKEK: Short titles with KeyType 2 editions
        /// - KS0: Same as WKEK
        /// - MKEK: Same as WKEK
        /// - EFEK: Same as WKEK
        /// - GPS: Same as BTEK
        /// </summary>
        private void PopulateKeyTypeFilteredCollections()
        {
            // ========== SHORT TITLE LISTS ==========

            // BTEK: Only short titles that have KeyType 6 editions
            var btekShortTitles = shortTitles
                .Where(st => st.Edition != null && st.Edition.Any(e =>
                    e.Segment != null && e.Segment.Any(s => s.KeyType == 6)))
                .ToList();
            // A short title qualifies if any of its editions has at least one segment of the key
            // type. A null Edition or Segment list excludes the title instead of throwing.
            BTEKShortTitles = new ObservableCollection<ShortTitle>(btekShortTitles);

            // WKEK: Only short titles that have KeyType 2 editions
            var wkekShortTitles = shortTitles
                .Where(st => st.Edition != null && st.Edition.Any(e =>
                    e.Segment != null && e.Segment.Any(s => s.KeyType == 2)))
                .ToList();
            // The same filtered list feeds several dropdowns. Each ObservableCollection
            // constructor copies the items, so adding or removing in one dropdown does not change
            // the others, though the ShortTitle objects are shared.
            WKEKShortTitles = new ObservableCollection<ShortTitle>(wkekShortTitles);

            // KS0: Same as WKEK (KS0 field uses KeyType 2 editions)
            KS0ShortTitles = new ObservableCollection<ShortTitle>(wkekShortTitles);

            // MKEK: Same as WKEK
            MKEKShortTitles = new ObservableCollection<ShortTitle>(wkekShortTitles);

            // EFEK: Same as WKEK
            EFEKShortTitles = new ObservableCollection<ShortTitle>(wkekShortTitles);

            // GPS: Same as BTEK
            GPSShortTitles = new ObservableCollection<ShortTitle>(btekShortTitles);

            // ========== EDITION LISTS ==========

            // BTEK Editions: Only KeyType 6 editions
            var btekEditions = editions
                .Where(e => e.Segment != null && e.Segment.Any(s => s.KeyType == 6))
                .ToList();
            // The start and end dropdowns get separate collections built from the same filtered
            // editions.
            BTEKStartEditions = new ObservableCollection<Edition>(btekEditions);
            BTEKEndEditions = new ObservableCollection<Edition>(btekEditions);

            // WKEK Editions: Only KeyType 2 editions
            var wkekEditions = editions
                .Where(e => e.Segment != null && e.Segment.Any(s => s.KeyType == 2))
                .ToList();
            // Editions are filtered on their own Segment lists, separately from the short-title
            // filter. An edition can therefore appear here even if its short title's Edition list
            // differs.
            WKEKEditions = new ObservableCollection<Edition>(wkekEditions);

            // KS0 Editions: Same as WKEK (KS0 uses KeyType 2 editions)
            KS0Editions = new ObservableCollection<Edition>(wkekEditions);

            // MKEK Editions: Same as WKEK
            MKEKEditions = new ObservableCollection<Edition>(wkekEditions);

            // EFEK Editions: Same as WKEK
            EFEKEditions = new ObservableCollection<Edition>(wkekEditions);

            // GPS Editions: Same as BTEK
            GPSEditions = new ObservableCollection<Edition>(btekEditions);

            // The log shows the six short-title counts; edition counts are not logged.
            LogDebug($"Populated KeyType-filtered collections: BTEK={BTEKShortTitles.Count}, WKEK={WKEKShortTitles.Count}, " +
                $"KS0={KS0ShortTitles.Count}, MKEK={MKEKShortTitles.Count}, EFEK={EFEKShortTitles.Count}, GPS={GPSShortTitles.Count}");
        }

        #endregion

        #region Check For Id
        private void CheckForId()
        {
        }
        #endregion

        #region After View Loaded 
        public void AfterViewLoaded()
        { 
        
        }
        #endregion


        #region Initialize New Mission
        /// <summary>
        /// Resets the form to a blank mission: groups are emptied, the name and mission dates are
        /// blanked, then AddMissionGroup is called on the now-empty list.
        /// </summary>
        private void InitializeNewMission()
        {
            // Clearing before AddMissionGroup means the new group is built from an empty
            // collection.
            MissionGroups.Clear();
            
            MissionName = string.Empty;
            MissionStartDate = string.Empty;
            MissionEndDate = string.Empty;

            AddMissionGroup();

        }
        #endregion

        #region UI Update
        /// <summary>
        /// Rebuilds the whole form from the saved mission named by missionName. A blank name, or a
        /// name not found by SerializeService, falls back to a new mission.
        /// </summary>
        private void UpdateMissionUI(string missionName)
        {
            // Clear ALL previous state
            MissionGroups.Clear();
            // EditionMonth is reset before any branch, so even the blank-name and not-found paths
            // start from 0.
            EditionMonth = 0;
            // ✅ Handle empty/null missionName
            if (string.IsNullOrWhiteSpace(missionName))
            {
                InitializeNewMission();
                return;
            }

            // The mission is fetched together with its groups in one call; null means no stored
            // mission with that name.
            var mission = SerializeService.RetrieveMissionPlanWithGroups(missionName);

            // Validate mission exists

            if (mission == null)
            {
                MessageBox.Show($"Mission '{missionName}' not found.", "Warning!",
                    MessageBoxButton.OK, MessageBoxImage.Information);
                InitializeNewMission();
                return;
            }

            // 🔥 LOAD EQUIPMENTPROFILE FIRST
            // Select Equipment equipment profile for this mission BEFORE loading groups
            if (!string.IsNullOrWhiteSpace(mission.EquipmentProfile))
            {
                // The profile is set before the groups are built because each group's visibility
                // flags and label read EquipmentProfile. If no profile in NEWProfile matches, it
                // becomes null. A blank stored profile name leaves the previous EquipmentProfile
                // in place.
                EquipmentProfile = NEWProfile.FirstOrDefault(x => x.Name == mission.EquipmentProfile);
                ShowEquipType();
            }

            


            // Populate MissionGroups
            if (mission.MissionGroups != null && mission.MissionGroups.Count > 0)
            {
                foreach (var group in mission.MissionGroups)
                {
                    // Groups are numbered 1, 2, 3... in the order the stored mission returns them,
                    // and each header text follows that number.
                    var vm = new MissionGroupViewModel(this, group);
                    vm.GroupNumber = MissionGroups.Count + 1;
                    vm.HeaderText = $"Mission Group {vm.GroupNumber}";
                    // These flags are set once at load time from the profile name; they are not
                    // recomputed here if the profile changes later.
                    vm.IsKS0Visible = EquipmentProfile?.Name == "Collins/Raytheon";
                    vm.IsANPRC161SpecificVisible = EquipmentProfile?.Name == "AN/PRC-161";
                    vm.WKEKLabel = EquipmentProfile?.Name == "AN/PRC-161" ? "KEK:" : "WKEK / WBKEK:";
                    MissionGroups.Add(vm);
                }
            }
            else
            {
                AddMissionGroup();
            }

            // Set mission-level dates
            if (MissionGroups.Count > 0)
            {
                // The date strings are parsed and ordered as dates, so groups in different years
                // give the correct mission range.
                MissionStartDate = MissionGroups.Where(g => ParseGroupDate(g.StartDate) != null).OrderBy(g => ParseGroupDate(g.StartDate)).Select(g => g.StartDate).FirstOrDefault() ?? "";
                // Groups whose dates ParseGroupDate cannot read are skipped. With no readable
                // start or end date, the matching mission field becomes an empty string.
                MissionEndDate = MissionGroups.Where(g => ParseGroupDate(g.EndDate) != null).OrderByDescending(g => ParseGroupDate(g.EndDate)).Select(g => g.EndDate).FirstOrDefault() ?? "";
            }


        }
        #endregion


        #region Allowed to Execute       

        /// <summary>
        /// Determines if the mission can be executed based on valid data.
        /// </summary>
        private bool AllowedToExecute()
        {
            // Execution needs a mission name and at least one group, and every group must pass the
            // checks below; the first failing group returns false.
            if (string.IsNullOrWhiteSpace(MissionName))
                return false;

            if (MissionGroups.Count == 0)
                return false;

            foreach (var g in MissionGroups)
            {
                // Each group needs BTEK and WKEK short titles and editions, at least one WII entry
                // with every entry exactly 9 characters long, at least one CVLL tag, an encryption
                // type and a start date. EndDate is not checked.
                if (g.BTEKShortTitle == null || g.BTEKEdition == null ||
                    g.WKEKShortTitle == null || g.WKEKEdition == null ||
                    g.WIISelection.Count == 0 ||
                    g.WIISelection.Any(w => w.Length != 9) ||
                    g.CVLLSelection.Count == 0 ||
                    g.EncryptionType == null ||
                    string.IsNullOrWhiteSpace(g.StartDate))
                {
                    return false;
                }
                // KS0 fields are only required for Collins/Raytheon equipment
                if (g.IsKS0Visible)
                {
                    // KS0 selections are checked only for groups where IsKS0Visible was set from
                    // the profile.
                    if (g.KS0ShortTitle == null || g.KS0Edition == null)
                        return false;
                }
            }

            // Reached only when every group passed. A single valid group is enough when it is the
            // only one.
            return true;
        }

        /// <summary>
        /// Recomputes ExecuteEnabled, tells the import, export and send commands to re-query their
        /// can-execute state, then refreshes the duplicate-identity warnings.
        /// </summary>
        public void RevalidateExecuteEnabled()
        {
            // The flag is updated before the notifications so that any can-execute check run by
            // them reads the new value.
            ExecuteEnabled = AllowedToExecute();
            MissionPlanImportCommand.NotifyCanExecuteChanged();
            MissionPlanExportCommand.NotifyCanExecuteChanged();
            SendMissionToUPhilCommand.NotifyCanExecuteChanged();
            UpdateDuplicateIdentityWarnings();
        }

        /// <summary>
        /// Runs the full mission validation but keeps only duplicate-identity findings. It then
        /// writes a per-group warning and a combined summary.
        /// </summary>
        public void UpdateDuplicateIdentityWarnings()
        {
            // ToList keeps the filtered findings so each group's lookup below does not run
            // Validate again.
            var findings = MissionValidationService.Validate(MissionGroups)
                .Where(f => f.Check == MissionValidationCheck.DuplicateMissionIdentity)
                .ToList();

            foreach (var group in MissionGroups)
            {
                // A group listed in several findings shows only the first one's message.
                var finding = findings.FirstOrDefault(f => f.GroupNumbers.Contains(group.GroupNumber));
                group.HasDuplicateIdentityWarning = finding != null;
                group.DuplicateIdentityWarning = finding == null
                    ? string.Empty
                    : finding.Message + " Export to CD and Send To UPhil are blocked until resolved.";
            }

            // With two findings, the summary is two bullet lines followed by the line saying
            // export and send are blocked.
            HasBlockingDuplicateWarning = findings.Count > 0;
            DuplicateIdentitySummary = findings.Count == 0
                ? string.Empty
                : string.Join(Environment.NewLine, findings.Select(f => "• " + f.Message)) +
                  Environment.NewLine +
                  "Export to CD and Send To UPhil are blocked until resolved.";
        }

        /// <summary>
        /// Called by MissionGroupViewModel when MKEK has been completely loaded.
        /// </summary>
        public void OnMKEKLoaded(MissionGroupViewModel group)
        {
            // Completes a wait registered for this group, if there is one. TryRemove takes the
            // entry out before it is signaled, so a second call for the same group finds nothing
            // and does not signal again.
            LogDebug($"[MissionPlanViewModel] MKEK loaded for group {group.GroupNumber}. UPhil send can proceed past manual continue.");

            // If a continuer is registered for this group, signal it.
            if (_mkekLoadContinuers != null && _mkekLoadContinuers.TryRemove(group, out var tcs))
            {
                // The null-conditional call skips a stored null value instead of throwing.
                tcs?.SetResult(true);
            }
        }


        #endregion


        #region Validate Data 
        /// <summary>
        /// Returns true when validation reports no duplicate-group finding. Other finding kinds are
        /// ignored here, and nothing in MissionGroups is changed.
        /// </summary>
        private bool ValidateNoDuplicateGroups()
        {
            // Simple blocking validation - NO AUTO-FIX
            var findings = MissionValidationService.Validate(MissionGroups);
            // An empty group list gives no findings in this check's filter, so the result depends
            // only on what Validate returns for it.
            return !findings.Any(f => f.Check == MissionValidationCheck.DuplicateGroups);
        }
        #endregion


    }
}
