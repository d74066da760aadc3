/*
 * Writes key files and manifest entries for one mission group. It handles BTEK, then WKEK, then
 * KS0, and each runs only if its edition is selected. For each type it loads the edition's
 * segments through SerializeService and builds a tag with StructTransfer. It appends the bytes
 * from ExtractKeyMaterialBytes, can put a four-byte FDU header in front, and writes the file under
 * baseDir in a folder tree of key type, short title and edition. BTEK adds WII and CVLL folder
 * levels. Each file is recorded in groupManifest, reusing short-title and edition entries already
 * there. Exceptions inside a type's block are logged and shown in a message box, and the method
 * then moves on to the next type. The return value adds the files from ProcessANPRC161Keys to its
 * own count.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using ReceivedKeyProcessorApp.Domain.Models;
using ReceivedKeyProcessorApp.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using SegmentData = ReceivedKeyProcessorApp.Domain.Models.SegmentData;

namespace ReceivedKeyProcessorApp.ViewModels
{
    public partial class MissionPlanViewModel : ObservableObject
    {
        /// <summary>
        /// Each key type has its own guard, so any mix of BTEK, WKEK and KS0 can be selected.
        /// groupManifest is taken by ref and its lists are changed in place. The same reference is
        /// passed on to ProcessANPRC161Keys at the end. baseDir is the root for every output folder
        /// and the base for every manifest RelativePath, so all files written here sit below it.
        /// </summary>
        private int ProcessMissionGroup(MissionGroupViewModel group, DirectoryInfo baseDir, ref KeysManifest groupManifest)
        {
            // The initial 0 never reaches StructTransfer, because each call site runs after its
            // block has assigned 1, 2 or 3.
            int keySelect = 0;
            // A counter goes up only once a file's bytes have been written. For BTEK the increment
            // comes before the ECU KEK ID check. A file whose check then throws stays counted even
            // though an error dialog appears.
            int btekFilesCreated = 0;
            int wkekFilesCreated = 0;
            int ks0FilesCreated = 0;

            // Logging the group's inputs before any work means the log shows what was requested
            // even if a later step fails. These lines sit outside every try block, so an exception
            // while formatting them leaves the method with nothing processed.
            LogDebug($"[ProcessMissionGroup] Starting for group {group.GroupNumber}");
            LogDebug($"[ProcessMissionGroup] BTEKEdition: {group.BTEKEdition?.EditionName ?? "null"}");
            LogDebug($"[ProcessMissionGroup] WKEKEdition: {group.WKEKEdition?.EditionName ?? "null"}");
            LogDebug($"[ProcessMissionGroup] KS0Edition: {group.KS0Edition?.EditionName ?? "null"}");
            LogDebug($"[ProcessMissionGroup] StartDate: {group.StartDate ?? "null"}");
            LogDebug($"[ProcessMissionGroup] WIIs: [{string.Join(",", group.WIISelection)}]");
            LogDebug($"[ProcessMissionGroup] CVLLs: [{string.Join(",", group.CVLLSelection)}]");
            LogDebug($"[ProcessMissionGroup] EncryptionType: {group.EncryptionType?.Name ?? "null"}");
            LogDebug($"[ProcessMissionGroup] EquipmentProfile: {EquipmentProfile?.Name ?? "null"}");

            // Process BTEK if edition is selected
            if (group.BTEKEdition != null)
            {
                LogDebug($"[ProcessMissionGroup] Processing BTEK...");
                // The outer try covers retrieval, validation, folder creation, manifest setup and
                // the whole fan-out. An exception outside the inner per-segment try abandons the
                // rest of the BTEK work for this group, but WKEK and KS0 still run afterwards.
                try
                {
                    // Retrieve segments from database using the C# SerializeService
                    LogDebug($"[ProcessMissionGroup] Retrieving BTEK segments from database...");
                    // The copy to domain Segment keeps SegmentExpirationDate, which the WKEK and
                    // KS0 copies leave out. The BTEK loop finds segments by Number, so the order
                    // in which retrieval returns them does not affect which file gets which
                    // segment.
                    var coreSegments = SerializeService.RetrieveSelectSegmentsFromDatabase(group.BTEKEdition.EditionId);
                    var btekSegments = new ObservableCollection<ReceivedKeyProcessorApp.Domain.Models.Segment>(
                        coreSegments.Select(s => new ReceivedKeyProcessorApp.Domain.Models.Segment {
                            SegmentId = s.SegmentId,
                            SegmentName = s.SegmentName,
                            Number = s.Number,
                            TextID = s.TextID,
                            EncryptedKey = s.EncryptedKey,
                            EditionId = s.EditionId,
                            SegmentExpirationDate = s.SegmentExpirationDate
                        }).ToList()
                    );

                    // Validate segment keys — warn user if any have empty keys
                    var emptyKeySegments = ValidateSegmentKeys(btekSegments, "BTEK");
                    // The dialog only informs. Segments with empty keys stay in btekSegments and
                    // are dropped one at a time by the IsNullOrEmpty check in the loop, so they
                    // get no file and no manifest entry. The message box is modal, so processing
                    // waits until the user clicks OK.
                    if (emptyKeySegments.Count > 0)
                    {
                        LogDebug($"[ProcessMissionGroup] BTEK key validation failed: {emptyKeySegments.Count} segment(s) with empty/invalid keys");
                        string emptyKeyMessage = string.Join(Environment.NewLine, emptyKeySegments);
                        MessageBox.Show(
                            $"The following BTEK segments have no encrypted key data and will be skipped:{Environment.NewLine}{Environment.NewLine}{emptyKeyMessage}",
                            "BTEK Key Validation Warning",
                            MessageBoxButton.OK,
                            MessageBoxImage.Warning
                        );
                    }

                    // keySelect is one shared variable that each key type sets just before
                    // its StructTransfer call. The order of the blocks therefore does not carry a
                    // value from one type into the next.
                    keySelect = 1; // BTEK

                    LogDebug($"[ProcessMissionGroup] Processing BTEK: Edition={group.BTEKEdition.EditionName}, SegmentsCount={btekSegments.Count}, StartDay={group.BTEKSegmentStartDay}, SegmentCount={group.BTEKSegmentCount}");
                    
                    // An edition with no segments skips the fan-out, so no BTEK folders are
                    // created. Control goes to the warning in the else branch instead.
                    if (btekSegments.Count > 0)
                    {
                        // WII/CVLL = "Unknown"/"R001" is only used for missions with zero WII/CVLL lines (All/Roll/Column distribution)
                        int startSegment = group.BTEKSegmentStartDay;
                        // StartDay and Count select segment Numbers, not list positions. With
                        // StartDay 3 and Count 4 the loop asks for Numbers 3, 4, 5 and 6.
                        int segCount = group.BTEKSegmentCount;
                        // Every WII is paired with every CVLL. Two WIIs and three CVLLs give six
                        // folders, and each gets the same segment window and its own manifest
                        // edition entry. ToList takes a copy, so the loops do not walk the group's
                        // live collections.
                        var wiiList = group.WIISelection.Count > 0 ? group.WIISelection.ToList() : new List<string> { "Unknown" };
                        var cvllList = group.CVLLSelection.Count > 0 ? group.CVLLSelection.ToList() : new List<string> { "R001" };

                        LogDebug($"[ProcessMissionGroup] BTEK fan-out: startSegment={startSegment}, segCount={segCount}, totalSegments={btekSegments.Count}, WIIs=[{string.Join(",", wiiList)}], CVLLs=[{string.Join(",", cvllList)}]");

                        string btekShortTitle = group.BTEKShortTitle?.NationalShortTitle ?? "";

                        foreach (var wii in wiiList)
                        {
                            foreach (var cvll in cvllList)
                            {
                                // Create output directory structure
                                DirectoryInfo btekBaseDir = new DirectoryInfo(System.IO.Path.Combine(baseDir.ToString(), "BTEK\\"));
                                btekBaseDir.CreateSubdirectory(wii);

                                DirectoryInfo wiiDir = new DirectoryInfo(System.IO.Path.Combine(btekBaseDir.ToString(), wii + "\\"));
                                wiiDir.CreateSubdirectory(cvll);

                                DirectoryInfo cvllDir = new DirectoryInfo(System.IO.Path.Combine(wiiDir.ToString(), cvll + "\\"));

                                // Replacing spaces keeps the folder name to one token, for example
                                // "AB CD" becomes "AB_CD". No other characters are changed.
                                string cleanShortTitle = (group.BTEKShortTitle?.NationalShortTitle ?? "Unknown").Replace(" ", "_");
                                cvllDir.CreateSubdirectory(cleanShortTitle);

                                DirectoryInfo shortTitleDir = new DirectoryInfo(System.IO.Path.Combine(cvllDir.ToString(), cleanShortTitle + "\\"));

                                shortTitleDir.CreateSubdirectory(group.BTEKEdition.EditionName);
                                DirectoryInfo editionDir = new DirectoryInfo(System.IO.Path.Combine(shortTitleDir.ToString(), group.BTEKEdition.EditionName));

                                // Capture ECU KEK ID from first BTEK file for verification (offset 43-46 contains the super-encryption cert ID)
                                byte[]? firstBtekEcuKekId = null;
                                // Both variables are declared inside the CVLL loop, so the
                                // consistency check starts again for every WII/CVLL folder. The
                                // first file written in a folder sets the reference ID, and only
                                // the later files in that same folder are compared with it.
                                string? firstBtekFilePath = null;

                                // Get or create ShortTitle entry in manifest
                                var stManifest = groupManifest.BTEK.FirstOrDefault(st => st.ShortTitle == btekShortTitle);
                                if (stManifest == null)
                                {
                                    stManifest = new BtekShortTitleManifest { ShortTitle = btekShortTitle, Editions = new List<BtekEditionManifest>() };
                                    groupManifest.BTEK.Add(stManifest);
                                }

                                // Get ECU KEK cross-reference info
                                string ecuKekSourceShortTitle = group.WKEKShortTitle?.NationalShortTitle ?? "";
                                // The BTEK entry records which WKEK short title and edition go
                                // with it. When no WKEK edition is selected, both values are "".
                                string ecuKekSourceEdition = group.WKEKEdition?.EditionName ?? "";

                                // Edition entries match on five fields: edition, WII, CVLL and
                                // both ECU KEK source values. The same BTEK edition paired with
                                // another WKEK edition gets its own entry. A repeated combination
                                // adds its segments to the entry that already exists.
                                var editionManifest = stManifest.Editions.FirstOrDefault(e => e.Edition == group.BTEKEdition.EditionName && e.Wii == wii && e.Cvll == cvll && e.EcuKekSourceShortTitle == ecuKekSourceShortTitle && e.EcuKekSourceEdition == ecuKekSourceEdition);
                                if (editionManifest == null)
                                {
                                    editionManifest = new BtekEditionManifest
                                    {
                                        Edition = group.BTEKEdition.EditionName,
                                        Register = group.BTEKEdition.Register,
                                        Wii = wii,
                                        Cvll = cvll,
                                        EncryptionType = group.EncryptionType?.Name ?? "ACC",
                                        EcuKekSourceShortTitle = ecuKekSourceShortTitle,
                                        EcuKekSourceEdition = ecuKekSourceEdition,
                                        EcuKekSourceSegment = 1,
                                        Segments = new List<SegmentData>()
                                    };
                                    stManifest.Editions.Add(editionManifest);
                                }

                                // Write BTEK segment files for each day in this WII/CVLL range
                                for (int seg = startSegment; seg < startSegment + segCount && seg <= btekSegments.Max(s => s.Number); seg++)
                                {
                                    // The window ends at StartDay + Count − 1 or at the highest
                                    // segment Number, whichever comes first. With StartDay 5,
                                    // Count 10 and a highest Number of 8, the loop covers 5 to 8.
                                    // Max is worked out again on every pass. A Number missing from
                                    // the edition gives null here and is skipped without a log
                                    // line or dialog.
                                    var segment = btekSegments.FirstOrDefault(s => s.Number == seg);
                                    if (segment != null)
                                    {
                                        // Empty keys were already listed in the validation dialog,
                                        // so here they are only logged.
                                        if (string.IsNullOrEmpty(segment.EncryptedKey))
                                        {
                                            LogDebug($"[ProcessMissionGroup] Skipping BTEK segment {seg} - EncryptedKey is null or empty");
                                            continue;
                                        }

                                        // The inner try isolates one segment. If writing or
                                        // checking it throws, an error dialog is shown and the
                                        // loop goes on to the next segment Number.
                                        try
                                        {
                                            LogDebug($"[ProcessMissionGroup] Creating BTEK file for segment {seg}...");

                                            // Segment effective date: mission start date + day offset
                                            var effectiveDate = DateTime.Parse(group.StartDate ?? "01/01/1970");
                                            // The day offset counts from the window start, not
                                            // from segment 1. With StartDay 3, segment 5 is dated
                                            // the start date plus 2 days. DateTime.Parse uses the
                                            // current culture. A StartDate it cannot read throws
                                            // for every segment, and each time the catch below
                                            // reports it.
                                            effectiveDate = effectiveDate.AddDays(seg - startSegment);

                                            LogDebug($"[ProcessMissionGroup] Calling StructTransfer for BTEK segment {seg}...");
                                            // StructTransfer returns the tag bytes that come
                                            // before the key material in the file. It receives the
                                            // segment, keySelect, the encryption type name and the
                                            // current WII and CVLL, so files in different folders
                                            // can get different tags.
                                            byte[] midsjtrs = StructTransfer(effectiveDate, group.BTEKEdition, 1, segment, keySelect, group, group.EncryptionType?.Name ?? "ACC", wii, cvll);

                                            LogDebug($"[ProcessMissionGroup] MIDSJTRS tag length: {midsjtrs.Length}");
                                            LogDebug($"[ProcessMissionGroup] EncryptedKey length: {segment.EncryptedKey?.Length ?? 0}");
                                            // The key bytes go right after the tag. The lengths of
                                            // the two arrays add up to dataLength.
                                            var encryptKey = ExtractKeyMaterialBytes(segment.EncryptedKey);
                                            LogDebug($"[ProcessMissionGroup] EncryptKey bytes length: {encryptKey.Length}");

                                            // Only the Collins/Raytheon profile gets ".key". Any
                                            // other profile, or none, gets ".bin". File names use
                                            // the unpadded segment Number, such as seg_7.bin,
                                            // while WKEK and KS0 always use seg_01.
                                            string btekFileExt = EquipmentProfile?.Name == "Collins/Raytheon" ? ".key" : ".bin";
                                            var filePath = System.IO.Path.Combine(editionDir.ToString(), "seg_" + seg + btekFileExt);
                                            LogDebug($"[ProcessMissionGroup] Writing BTEK file: {filePath}...");

                                            // Write file (with optional FDU header)
                                            ushort dataLength = (ushort)(midsjtrs.Length + encryptKey.Length);
                                            // With the header, the file holds one FCI byte chosen
                                            // by UseIssueFDU, then 0xB0, then the payload length
                                            // big-endian, then the tag and key. For a 60-byte tag
                                            // and a 32-byte key, dataLength is 92 (0x005C), so the
                                            // header is 0x01 0xB0 0x00 0x5C. The length does not
                                            // count the 4 header bytes, and the ushort cast keeps
                                            // only the low 16 bits of a sum above 65535.
                                            if (PrependFDUHeader)
                                            {
                                                byte fciByte2 = UseIssueFDU ? (byte)0x02 : (byte)0x01;
                                                byte fciByte3 = 0xB0; // Generic interface
                                                byte[] fduHeader = new byte[] {
                                                    (byte)(dataLength >> 8), (byte)(dataLength & 0xFF)
                                                };
                                                // FileMode.Create replaces a file of the same name.
                                                // Running again into the same baseDir overwrites
                                                // earlier output instead of failing.
                                                using (BinaryWriter binWriter = new BinaryWriter(File.Open(filePath, FileMode.Create)))
                                                {
                                                    binWriter.Write(fciByte2);
                                                    binWriter.Write(fciByte3);
                                                    binWriter.Write(fduHeader);
                                                    binWriter.Write(midsjtrs);
                                                    binWriter.Write(encryptKey);
                                                }
                                                LogDebug($"[ProcessMissionGroup] Created BTEK file with FDU header: {filePath}, FCI=0x{fciByte2:X2}{fciByte3:X2}, length={dataLength}, total size: {4 + midsjtrs.Length + encryptKey.Length} bytes");
                                            }
                                            else
                                            {
                                                using (BinaryWriter binWriter = new BinaryWriter(File.Open(filePath, FileMode.Create)))
                                                {
                                                    binWriter.Write(midsjtrs);
                                                    binWriter.Write(encryptKey);
                                                }
                                            }
                                            // This log line runs after either branch and gives the
                                            // size without the 4 header bytes.
                                            LogDebug($"[ProcessMissionGroup] Created BTEK file: {filePath}, total size: {midsjtrs.Length + encryptKey.Length} bytes");
                                            btekFilesCreated++;

                                            // Update MANIFEST - track file at segment level
                                            var btekRelativePath = Path.GetRelativePath(baseDir.FullName, filePath).Replace("\\", "/");
                                            // The entry is added only after the write succeeds, so
                                            // a segment whose write throws leaves nothing in the
                                            // manifest. Effective dates are written as yyyy-MM-dd.
                                            var segmentData = new SegmentData
                                            {
                                                SegmentNumber = seg,
                                                TextId = segment?.TextID ?? "",
                                                EffectiveDate = effectiveDate.ToString("yyyy-MM-dd"),
                                                ExpirationDate = segment?.SegmentExpirationDate ?? "",
                                                RelativePath = btekRelativePath
                                            };
                                            editionManifest.Segments.Add(segmentData);
                                            LogDebug($"[ProcessMissionGroup] Added BTEK segment to manifest: seg {seg}, path={btekRelativePath}");

                                            // ECU KEK ID verification: extract 4 bytes at offset 43-46 from each BTEK file
                                            byte[] ecuKekId = new byte[4];
                                            // Reads bytes 43 to 46 of the tag, so the tag must be
                                            // at least 47 bytes long. A shorter tag throws here,
                                            // after the file and its manifest entry already exist,
                                            // and the catch below reports it.
                                            System.Array.Copy(midsjtrs, 43, ecuKekId, 0, 4);
                                            // The hex form is only for log lines and the dialog.
                                            // The comparison itself uses the raw bytes.
                                            string ecuKekIdHex = BitConverter.ToString(ecuKekId).Replace("-", "");

                                            if (firstBtekEcuKekId == null)
                                            {
                                                firstBtekEcuKekId = ecuKekId;
                                                firstBtekFilePath = filePath;
                                                LogDebug($"[ProcessMissionGroup] ECU KEK ID verification: First BTEK file '{filePath}' has ECU KEK ID = 0x{ecuKekIdHex}");
                                            }
                                            else
                                            {
                                                string expectedHex = BitConverter.ToString(firstBtekEcuKekId).Replace("-", "");
                                                // SequenceEqual compares the two 4-byte arrays byte
                                                // by byte. A mismatch opens a modal error dialog,
                                                // but the file stays written, counted and listed in
                                                // the manifest.
                                                if (!firstBtekEcuKekId.SequenceEqual(ecuKekId))
                                                {
                                                    LogDebug($"[ProcessMissionGroup] ECU KEK ID MISMATCH! File '{filePath}' has ECU KEK ID = 0x{ecuKekIdHex}, expected 0x{expectedHex} from '{firstBtekFilePath}'");
                                                    System.Windows.MessageBox.Show($"ECU KEK ID Mismatch!\n\nFile: {filePath}\nFound: 0x{ecuKekIdHex}\nExpected: 0x{expectedHex} (from {firstBtekFilePath})\n\nAll BTEK segments in an edition should have the same ECU KEK ID.",
                                                        "ECU KEK ID Verification Failed", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                                                }
                                                else
                                                {
                                                    LogDebug($"[ProcessMissionGroup] ECU KEK ID verification: File '{filePath}' matches first file (0x{ecuKekIdHex})");
                                                }
                                            }
                                        }
                                        catch (Exception ex2)
                                        {
                                            // A failure is reported in three places: the debug
                                            // log, the global exception handler, and a dialog with
                                            // the message and stack trace. The segment loop then
                                            // goes on.
                                            LogDebug($"[ProcessMissionGroup] Error creating BTEK file for segment {seg}", ex2);
                                            GlobalExceptionHandler.LogException($"ProcessMissionGroup - BTEK file segment {seg}", ex2);
                                            System.Windows.MessageBox.Show($"Error creating BTEK file for segment {seg}: {ex2.Message}\n\nStack Trace:\n{ex2.StackTrace}", "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        LogDebug($"[ProcessMissionGroup] No segments found for BTEK edition: {group.BTEKEdition.EditionName}");
                        System.Windows.MessageBox.Show($"No segments found for BTEK edition: {group.BTEKEdition.EditionName}", "Warning", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                    }
                }
                catch (Exception btekEx)
                {
                    // Reached when retrieval, validation, folder creation or manifest setup
                    // throws. Any WII/CVLL combinations not yet written are abandoned, but the
                    // WKEK and KS0 blocks still run.
                    LogDebug($"[ProcessMissionGroup] Error in BTEK processing", btekEx);
                    GlobalExceptionHandler.LogException("ProcessMissionGroup - BTEK processing", btekEx);
                    System.Windows.MessageBox.Show($"Error in BTEK processing: {btekEx.Message}\n\nStack Trace:\n{btekEx.StackTrace}", "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                }
            }

            // Process WKEK if edition is selected
            if (group.WKEKEdition != null)
            {
                LogDebug($"[ProcessMissionGroup] Processing WKEK...");
                // WKEK has no WII/CVLL levels. Its output is
                // baseDir/root/shortTitle/edition/seg_01. The root is "WKEK" for L3Harris and
                // "KEK" for AN/PRC-161. It is "WBKEK" for Collins/Raytheon and also for any other
                // or missing profile.
                try
                {
                    // Determine directory name based on equipment profile
                    string wkekDirName = EquipmentProfile?.Name switch
                    {
                        "L3Harris" => "WKEK",
                        "AN/PRC-161" => "KEK",
                        _ => "WBKEK" // Collins/Raytheon
                    };
                    LogDebug($"[ProcessMissionGroup] EquipmentProfile: {EquipmentProfile?.Name}, WKEK directory name: {wkekDirName}");

                    // Create output directory structure
                    DirectoryInfo wkekBaseDir = new DirectoryInfo(System.IO.Path.Combine(baseDir.ToString(), wkekDirName + "\\"));
                    // Short titles are cleaned the same way as for BTEK: "Unknown" when missing,
                    // and spaces turned into underscores.
                    string cleanWkekShortTitle = (group.WKEKShortTitle?.NationalShortTitle ?? "Unknown").Replace(" ", "_");
                    wkekBaseDir.CreateSubdirectory(cleanWkekShortTitle);
                    DirectoryInfo shortTitleDir = new DirectoryInfo(System.IO.Path.Combine(wkekBaseDir.ToString(), cleanWkekShortTitle + "\\"));
                    // The folders are created before the segments are read. An edition with no
                    // segments, or one whose read throws, still leaves an empty edition folder.
                    shortTitleDir.CreateSubdirectory(group.WKEKEdition.EditionName);
                    DirectoryInfo editionDir = new DirectoryInfo(System.IO.Path.Combine(shortTitleDir.ToString(), group.WKEKEdition.EditionName));

                    keySelect = 2; // WKEK

                    // Retrieve segments from database using the C# SerializeService
                    LogDebug($"[ProcessMissionGroup] Retrieving WKEK segments from database...");
                    // This copy has no SegmentExpirationDate, which is why the manifest entry
                    // later uses a fixed expiration.
                    var wkekCoreSegments = SerializeService.RetrieveSelectSegmentsFromDatabase(group.WKEKEdition.EditionId);
                    var wkekSegments = new ObservableCollection<ReceivedKeyProcessorApp.Domain.Models.Segment>(
                        wkekCoreSegments.Select(s => new ReceivedKeyProcessorApp.Domain.Models.Segment {
                            SegmentId = s.SegmentId,
                            SegmentName = s.SegmentName,
                            Number = s.Number,
                            TextID = s.TextID,
                            EncryptedKey = s.EncryptedKey,
                            EditionId = s.EditionId
                        }).ToList()
                    );

                    LogDebug($"[ProcessMissionGroup] Processing WKEK: Edition={group.WKEKEdition.EditionName}, SegmentsCount={wkekSegments.Count}");

                    // At most one WKEK file is written per edition, however many segments come
                    // back.
                    if (wkekSegments.Count > 0)
                    {
                        // WKEK segment 1
                        try
                        {
                            LogDebug($"[ProcessMissionGroup] Creating WKEK file...");
                            // The WKEK date is the group start date with no day offset.
                            var effectiveDate = DateTime.Parse(group.StartDate ?? "01/01/1970");
                            // First() takes whichever segment retrieval lists first, whatever its
                            // Number. The file is still named seg_01 and recorded as SegmentNumber
                            // 1.
                            var segment = wkekSegments.First();
                            LogDebug($"[ProcessMissionGroup] First segment details - Number: {segment.Number}, SegmentId: {segment.SegmentId}, EncryptedKey length: {segment.EncryptedKey?.Length ?? 0}");

                            // Validate encrypted key before writing
                            if (string.IsNullOrEmpty(segment.EncryptedKey))
                            {
                                // There is no earlier validation dialog for WKEK, so this warning
                                // is the only notice the user gets. Nothing is written or counted
                                // for this edition.
                                LogDebug($"[ProcessMissionGroup] Skipping WKEK segment {segment.Number} - EncryptedKey is null or empty");
                                System.Windows.MessageBox.Show($"WKEK segment {segment.Number} has no encrypted key data and cannot be exported.", "WKEK Key Validation Warning", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                            }
                            else
                            {
                                LogDebug($"[ProcessMissionGroup] Calling StructTransfer for WKEK...");
                                // WKEK passes "AES" as the type and null for WII and CVLL. Its tag
                                // therefore has no folder-specific values, unlike BTEK.
                                byte[] midsjtrs = StructTransfer(effectiveDate, group.WKEKEdition, 1, segment, keySelect, group, "AES", null, null);

                                LogDebug($"[ProcessMissionGroup] MIDSJTRS tag length: {midsjtrs.Length}");
                                LogDebug($"[ProcessMissionGroup] EncryptedKey length: {segment.EncryptedKey?.Length ?? 0}");
                                var encryptKey = ExtractKeyMaterialBytes(segment.EncryptedKey);
                                LogDebug($"[ProcessMissionGroup] EncryptKey bytes length: {encryptKey.Length}");

                                // The extension follows the same profile rule as BTEK.
                                string wkekFileExt = EquipmentProfile?.Name == "Collins/Raytheon" ? ".key" : ".bin";
                                var filePath = System.IO.Path.Combine(editionDir.ToString(), "seg_01" + wkekFileExt);
                                LogDebug($"[ProcessMissionGroup] Writing WKEK file: {filePath}...");

                                // Write file (with optional FDU header)
                                ushort dataLength = (ushort)(midsjtrs.Length + encryptKey.Length);
                                // The header layout is the same as for BTEK: FCI byte, 0xB0,
                                // big-endian length of tag plus key.
                                if (PrependFDUHeader)
                                {
                                    byte fciByte2 = UseIssueFDU ? (byte)0x02 : (byte)0x01;
                                    byte fciByte3 = 0xB0;
                                    byte[] fduHeader = new byte[] {
                                        (byte)(dataLength >> 8), (byte)(dataLength & 0xFF)
                                    };
                                    using (BinaryWriter binWriter = new BinaryWriter(File.Open(filePath, FileMode.Create)))
                                    {
                                        binWriter.Write(fciByte2);
                                        binWriter.Write(fciByte3);
                                        binWriter.Write(fduHeader);
                                        binWriter.Write(midsjtrs);
                                        binWriter.Write(encryptKey);
                                    }
                                    LogDebug($"[ProcessMissionGroup] Created WKEK file with FDU header: {filePath}, FCI=0x{fciByte2:X2}{fciByte3:X2}, length={dataLength}, total size: {4 + midsjtrs.Length + encryptKey.Length} bytes");
                                }
                                else
                                {
                                    using (BinaryWriter binWriter = new BinaryWriter(File.Open(filePath, FileMode.Create)))
                                    {
                                        binWriter.Write(midsjtrs);
                                        binWriter.Write(encryptKey);
                                    }
                                }
                                LogDebug($"[ProcessMissionGroup] Created WKEK file: {filePath}, total size: {midsjtrs.Length + encryptKey.Length} bytes");
                                wkekFilesCreated++;

                                // Update MANIFEST - track WKEK file at segment level
                                // Manifest directory name uses same mapping as file path
                                string manifestWkekDir = EquipmentProfile?.Name switch
                                {
                                    "L3Harris" => "WKEK",
                                    "AN/PRC-161" => "KEK",
                                    _ => "WBKEK" // Collins/Raytheon
                                };

                                // Only "WKEK" and "WBKEK" have manifest lists. The AN/PRC-161
                                // mapping "KEK" gives null, so for that profile the WKEK file is
                                // written and counted but gets no manifest entry.
                                var wkekManifest = manifestWkekDir == "WKEK" ? groupManifest.WKEK :
                                                 manifestWkekDir == "WBKEK" ? groupManifest.WBKEK :
                                                 null;

                                if (wkekManifest != null)
                                {
                                    // Get or create ShortTitle entry in manifest
                                    string wkekShortTitle = group.WKEKShortTitle?.NationalShortTitle ?? "";
                                    // Short-title lookup uses the raw name with "" as the
                                    // fallback, as BTEK does, not the cleaned folder name.
                                    var stManifest = wkekManifest.FirstOrDefault(st => st.ShortTitle == wkekShortTitle);
                                    if (stManifest == null)
                                    {
                                        stManifest = new BtekShortTitleManifest { ShortTitle = wkekShortTitle, Editions = new List<BtekEditionManifest>() };
                                        wkekManifest.Add(stManifest);
                                    }

                                    // WKEK edition entries match on the edition name only. They
                                    // reuse the BTEK manifest types but leave the WII, CVLL,
                                    // encryption and ECU KEK fields unset.
                                    var editionManifest = stManifest.Editions.FirstOrDefault(e => e.Edition == group.WKEKEdition.EditionName);
                                    if (editionManifest == null)
                                    {
                                        editionManifest = new BtekEditionManifest
                                        {
                                            Edition = group.WKEKEdition.EditionName,
                                            Register = group.WKEKEdition.Register,
                                            Segments = new List<SegmentData>()
                                        };
                                        stManifest.Editions.Add(editionManifest);
                                    }

                                    // Track WKEK file at segment level
                                    var wkekRelativePath = Path.GetRelativePath(baseDir.FullName, filePath).Replace("\\", "/");
                                    // SegmentNumber is fixed at 1 to match the seg_01 file name.
                                    // The expiration is the fixed "9999-12-31" because the copied
                                    // segment has no expiration date.
                                    var segmentData = new SegmentData
                                    {
                                        SegmentNumber = 1,
                                        TextId = segment?.TextID ?? "",
                                        EffectiveDate = effectiveDate.ToString("yyyy-MM-dd"),
                                        ExpirationDate = "9999-12-31",
                                        RelativePath = wkekRelativePath
                                    };
                                    editionManifest.Segments.Add(segmentData);
                                }
                            }
                        }
                        catch (Exception ex2)
                        {
                            // An exception while writing the single WKEK file is reported here.
                            // Processing then goes on to KS0.
                            LogDebug("[ProcessMissionGroup] Error creating WKEK file", ex2);
                            GlobalExceptionHandler.LogException("ProcessMissionGroup - WKEK file", ex2);
                            System.Windows.MessageBox.Show($"Error creating WKEK file: {ex2.Message}\n\nStack Trace:\n{ex2.StackTrace}", "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                        }
                    }
                    else
                    {
                        // The edition folder created above stays empty in this case.
                        LogDebug($"[ProcessMissionGroup] No segments found for WKEK edition: {group.WKEKEdition.EditionName}");
                        System.Windows.MessageBox.Show($"No segments found for WKEK edition: {group.WKEKEdition.EditionName}", "Warning", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                    }
                }
                catch (Exception wkekEx)
                {
                    // Reached when folder creation or segment retrieval throws. The KS0 block
                    // still runs after this.
                    LogDebug($"[ProcessMissionGroup] Error in WKEK processing", wkekEx);
                    GlobalExceptionHandler.LogException("ProcessMissionGroup - WKEK processing", wkekEx);
                    System.Windows.MessageBox.Show($"Error in WKEK processing: {wkekEx.Message}\n\nStack Trace:\n{wkekEx.StackTrace}", "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                }
            }

            // Process KS0 if edition is selected (Collins/Raytheon only)
            if (group.KS0Edition != null && EquipmentProfile?.Name == "Collins/Raytheon")
            {
                // A KS0 edition selected under any other profile produces no files, no log line
                // and no dialog.
                LogDebug($"[ProcessMissionGroup] Processing KS0...");
                try
                {
                    // Create output directory structure
                    DirectoryInfo ks0BaseDir = new DirectoryInfo(System.IO.Path.Combine(baseDir.ToString(), "KS0\\"));
                    // The KS0 tree is baseDir/KS0/shortTitle/edition, with the short title cleaned
                    // as for BTEK and WKEK.
                    string cleanKs0ShortTitle = (group.KS0ShortTitle?.NationalShortTitle ?? "Unknown").Replace(" ", "_");
                    ks0BaseDir.CreateSubdirectory(cleanKs0ShortTitle);
                    DirectoryInfo shortTitleDir = new DirectoryInfo(System.IO.Path.Combine(ks0BaseDir.ToString(), cleanKs0ShortTitle + "\\"));
                    // As with WKEK, the folders exist before retrieval, so an edition with no
                    // segments leaves an empty folder.
                    shortTitleDir.CreateSubdirectory(group.KS0Edition.EditionName);
                    DirectoryInfo editionDir = new DirectoryInfo(System.IO.Path.Combine(shortTitleDir.ToString(), group.KS0Edition.EditionName));

                    // KS0 uses the same single-file layout as WKEK. It differs in its folder root,
                    // its keySelect value and the "ACC" type passed to StructTransfer.
                    keySelect = 3; // KS0

                    // Retrieve segments from database using the C# SerializeService
                    LogDebug($"[ProcessMissionGroup] Retrieving KS0 segments from database...");
                    // The copy leaves out SegmentExpirationDate, as the WKEK copy does.
                    var ks0CoreSegments = SerializeService.RetrieveSelectSegmentsFromDatabase(group.KS0Edition.EditionId);
                    var ks0Segments = new ObservableCollection<ReceivedKeyProcessorApp.Domain.Models.Segment>(
                        ks0CoreSegments.Select(s => new ReceivedKeyProcessorApp.Domain.Models.Segment {
                            SegmentId = s.SegmentId,
                            SegmentName = s.SegmentName,
                            Number = s.Number,
                            TextID = s.TextID,
                            EncryptedKey = s.EncryptedKey,
                            EditionId = s.EditionId
                        }).ToList()
                    );

                    LogDebug($"[ProcessMissionGroup] Processing KS0: Edition={group.KS0Edition.EditionName}, SegmentsCount={ks0Segments.Count}");

                    if (ks0Segments.Count > 0)
                    {
                        // KS0 segment 1
                        try
                        {
                            LogDebug($"[ProcessMissionGroup] Creating KS0 file...");
                            // The KS0 date is the group start date with no offset, parsed with the
                            // current culture.
                            var effectiveDate = DateTime.Parse(group.StartDate ?? "01/01/1970");
                            // Only the first segment returned is used, whatever its Number. It is
                            // written as seg_01.
                            var segment = ks0Segments.First();

                            // Validate encrypted key before writing
                            if (string.IsNullOrEmpty(segment.EncryptedKey))
                            {
                                // This dialog is the only notice of an empty KS0 key. Nothing is
                                // written, counted or added to the manifest.
                                LogDebug($"[ProcessMissionGroup] Skipping KS0 segment {segment.Number} - EncryptedKey is null or empty");
                                System.Windows.MessageBox.Show($"KS0 segment {segment.Number} has no encrypted key data and cannot be exported.", "KS0 Key Validation Warning", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                            }
                            else
                            {
                                LogDebug($"[ProcessMissionGroup] Calling StructTransfer for KS0...");
                                // WII and CVLL are null here, as for WKEK.
                                byte[] midsjtrs = StructTransfer(effectiveDate, group.KS0Edition, 1, segment, keySelect, group, "ACC", null, null);
                                LogDebug($"[ProcessMissionGroup] MIDSJTRS tag length: {midsjtrs.Length}");
                                LogDebug($"[ProcessMissionGroup] EncryptedKey length: {segment.EncryptedKey?.Length ?? 0}");
                                var encryptKey = ExtractKeyMaterialBytes(segment.EncryptedKey);
                                LogDebug($"[ProcessMissionGroup] EncryptKey bytes length: {encryptKey.Length}");

                                // This block runs only for Collins/Raytheon, so the extension here
                                // is always ".key".
                                string ks0FileExt = EquipmentProfile?.Name == "Collins/Raytheon" ? ".key" : ".bin";
                                var filePath = System.IO.Path.Combine(editionDir.ToString(), "seg_01" + ks0FileExt);
                                LogDebug($"[ProcessMissionGroup] Writing KS0 file: {filePath}...");

                                // Write file (with optional FDU header)
                                ushort dataLength = (ushort)(midsjtrs.Length + encryptKey.Length);
                                // The header layout and length rules are the same as in the BTEK
                                // and WKEK branches.
                                if (PrependFDUHeader)
                                {
                                    byte fciByte2 = UseIssueFDU ? (byte)0x02 : (byte)0x01;
                                    byte fciByte3 = 0xB0;
                                    byte[] fduHeader = new byte[] {
                                        (byte)(dataLength >> 8), (byte)(dataLength & 0xFF)
                                    };
                                    using (BinaryWriter binWriter = new BinaryWriter(File.Open(filePath, FileMode.Create)))
                                    {
                                        binWriter.Write(fciByte2);
                                        binWriter.Write(fciByte3);
                                        binWriter.Write(fduHeader);
                                        binWriter.Write(midsjtrs);
                                        binWriter.Write(encryptKey);
                                    }
                                    LogDebug($"[ProcessMissionGroup] Created KS0 file with FDU header: {filePath}, FCI=0x{fciByte2:X2}{fciByte3:X2}, length={dataLength}, total size: {4 + midsjtrs.Length + encryptKey.Length} bytes");
                                }
                                else
                                {
                                    using (BinaryWriter binWriter = new BinaryWriter(File.Open(filePath, FileMode.Create)))
                                    {
                                        binWriter.Write(midsjtrs);
                                        binWriter.Write(encryptKey);
                                    }
                                }
                                LogDebug($"[ProcessMissionGroup] Created KS0 file: {filePath}, total size: {midsjtrs.Length + encryptKey.Length} bytes");
                                ks0FilesCreated++;

                                // Update MANIFEST - track KS0 file at segment level
                                string ks0ShortTitle = group.KS0ShortTitle?.NationalShortTitle ?? "";
                                // KS0 entries go in groupManifest.KSO. They are matched by raw
                                // short title and then by edition name, as for WKEK.
                                var ks0StManifest = groupManifest.KSO.FirstOrDefault(st => st.ShortTitle == ks0ShortTitle);
                                if (ks0StManifest == null)
                                {
                                    ks0StManifest = new BtekShortTitleManifest { ShortTitle = ks0ShortTitle, Editions = new List<BtekEditionManifest>() };
                                    groupManifest.KSO.Add(ks0StManifest);
                                }
                                var ks0EditionManifest = ks0StManifest.Editions.FirstOrDefault(e => e.Edition == group.KS0Edition.EditionName);
                                if (ks0EditionManifest == null)
                                {
                                    ks0EditionManifest = new BtekEditionManifest
                                    {
                                        Edition = group.KS0Edition.EditionName,
                                        Register = group.KS0Edition.Register,
                                        Segments = new List<SegmentData>()
                                    };
                                    ks0StManifest.Editions.Add(ks0EditionManifest);
                                }
                                // Track KS0 file at segment level
                                var ks0RelativePath = Path.GetRelativePath(baseDir.FullName, filePath).Replace("\\", "/");
                                // SegmentNumber 1 and expiration "9999-12-31" are fixed here, as
                                // in the WKEK entry.
                                var ks0SegmentData = new SegmentData
                                {
                                    SegmentNumber = 1,
                                    TextId = segment?.TextID ?? "",
                                    EffectiveDate = effectiveDate.ToString("yyyy-MM-dd"),
                                    ExpirationDate = "9999-12-31",
                                    RelativePath = ks0RelativePath
                                };
                                ks0EditionManifest.Segments.Add(ks0SegmentData);
                            }
                        }
                        catch (Exception ex2)
                        {
                            // A failure with the single KS0 file is logged, passed to the global
                            // handler and shown. The summary and the AN/PRC-161 step still follow.
                            LogDebug("[ProcessMissionGroup] Error creating KS0 file", ex2);
                            GlobalExceptionHandler.LogException("ProcessMissionGroup - KS0 file", ex2);
                            System.Windows.MessageBox.Show($"Error creating KS0 file: {ex2.Message}\n\nStack Trace:\n{ex2.StackTrace}", "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                        }
                    }
                    else
                    {
                        LogDebug($"[ProcessMissionGroup] No segments found for KS0 edition: {group.KS0Edition.EditionName}");
                        System.Windows.MessageBox.Show($"No segments found for KS0 edition: {group.KS0Edition.EditionName}", "Warning", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                    }
                }
                catch (Exception ks0Ex)
                {
                    // Reached when folder creation or segment retrieval throws. The method still
                    // goes on to the summary log and the AN/PRC-161 step.
                    LogDebug($"[ProcessMissionGroup] Error in KS0 processing", ks0Ex);
                    GlobalExceptionHandler.LogException("ProcessMissionGroup - KS0 processing", ks0Ex);
                    System.Windows.MessageBox.Show($"Error in KS0 processing: {ks0Ex.Message}\n\nStack Trace:\n{ks0Ex.StackTrace}", "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                }
            }

            // This summary is logged before the AN/PRC-161 step, so its counts leave out those
            // files.
            LogDebug($"[ProcessMissionGroup] Completed. Files created: BTEK={btekFilesCreated}, WKEK={wkekFilesCreated}, KS0={ks0FilesCreated}");

            // Process AN/PRC-161 keys
            int anPrc161FilesCreated = ProcessANPRC161Keys(group, baseDir, ref groupManifest);

            // ProcessANPRC161Keys is called for every group and receives the same manifest by
            // reference. Its count is added to the total, so 6 BTEK, 1 WKEK, 0 KS0 and 2 from that
            // step return 9.
            return btekFilesCreated + wkekFilesCreated + ks0FilesCreated + anPrc161FilesCreated;
        }
    }
}
