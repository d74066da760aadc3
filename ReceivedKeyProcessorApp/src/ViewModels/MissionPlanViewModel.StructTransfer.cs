/*
 * Builds the binary key tag for one key by filling the shared MidsJtrsTag object and serializing
 * it, with the field values chosen by equipment profile and keySelect. The common header fields
 * and the start time are set first. A nested switch then fills the key-specific fields, and for
 * some keys it derives a 4-byte ECU KEK ID from a SHA-1 hash of short title, edition and KEK
 * segment number. The AN/PRC-161 profile instead delegates to a template generator and returns its
 * 103 bytes directly. The other profiles continue to the shared tail, which normalizes TextField,
 * computes both CRCs in order and writes every field through a BinaryWriter.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using log4net;
using log4net.Appender;
using log4net.Repository.Hierarchy;
using ReceivedKeyProcessorApp.Core.Contracts;
using ReceivedKeyProcessorApp.Core.Models;
using ReceivedKeyProcessorApp.Domain.Models;
using ReceivedKeyProcessorApp.Models;
using ReceivedKeyProcessorApp.Services;
using System;
using System.Buffers.Binary;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using System.Xml.Serialization;

namespace ReceivedKeyProcessorApp.ViewModels
{
    public partial class MissionPlanViewModel : ObservableObject
    {
        /// <summary>
        /// Method to generate a new Struct<para />        
        /// </summary>
        /// <param name="wiiOverride">Optional WII value override for manual tag creation</param>
        /// <param name="cvllOverride">Optional CVLL value override for manual tag creation</param>
        byte[] StructTransfer(DateTime currentDate, Domain.Models.Edition edition, int KekSegID, Domain.Models.Segment segment, int keySelect, MissionGroupViewModel group, string encryptionType = "ACC", string? wiiOverride = null, string? cvllOverride = null)
        {
            // A null edition yields an empty array before anything is logged or changed in
            // MidsJtrsTag. There is no matching guard for group: the log call below dereferences
            // it, so a null group throws a NullReferenceException to the caller.
            if (edition == null) return Array.Empty<byte>();
            
            // These debug lines record every input that feeds the tag, and "null" stands in for
            // missing values, so a bad tag can be traced back to its group and edition settings.
            LogDebug($"[StructTransfer] Starting: keySelect={keySelect}, encryptionType={encryptionType}");
            LogDebug($"[StructTransfer] Edition: {edition?.EditionName ?? "null"}");
            LogDebug($"[StructTransfer] Segment: {segment?.Number.ToString() ?? "null"}");
            LogDebug($"[StructTransfer] group.WKEKEdition: {group.WKEKEdition?.EditionName ?? "null"}");
            LogDebug($"[StructTransfer] group.BTEKShortTitle: {group.BTEKShortTitle?.NationalShortTitle ?? "null"}");
            LogDebug($"[StructTransfer] group.WKEKShortTitle: {group.WKEKShortTitle?.NationalShortTitle ?? "null"}");
            LogDebug($"[StructTransfer] group.KS0ShortTitle: {group.KS0ShortTitle?.NationalShortTitle ?? "null"}");
            LogDebug($"[StructTransfer] group.WIIValue: {group.WIIValue ?? "null"}");
            LogDebug($"[StructTransfer] group.MissionCVLL: {group.MissionCVLL ?? "null"}");
            
            // Encoding.ASCII maps each character to exactly one byte and replaces non-ASCII
            // characters with '?', so a padded string of N characters becomes N bytes and the
            // fixed field widths below hold.
            Encoding ascii = Encoding.ASCII;
            
            // Looks up the segments of the group's WKEK edition; when WKEKEdition is null the
            // lookup is skipped and only a message is logged.
            if (group.WKEKEdition != null)
            {
                LogDebug("[StructTransfer] Retrieving hash segments from WKEK edition...");
                // Each row from the database is copied into a new Domain segment with six
                // properties carried over, and the list is wrapped in an ObservableCollection.
                var selectSegments = new ObservableCollection<Domain.Models.Segment>(
                    SerializeService.RetrieveSelectSegmentsFromDatabase(group.WKEKEdition.EditionId)
                        .Select(s => new Domain.Models.Segment
                        {
                            SegmentId = s.SegmentId,
                            SegmentName = s.SegmentName,
                            Number = s.Number,
                            TextID = s.TextID,
                            EncryptedKey = s.EncryptedKey,
                            EditionId = s.EditionId
                        }).ToList());
                
                // The segment count decides which of the two debug messages is written; an empty
                // result does not stop tag generation.
                if (selectSegments.Count > 0)
                {
                    var hashSegment = selectSegments.First();
                    LogDebug("[StructTransfer] Retrieved hash segment successfully");
                }
                else
                {
                    LogDebug("[StructTransfer] No hash segments found for WKEK edition");
                }
            }
            else
            {
                LogDebug("WKEKEdition is null in StructTransfer, cannot retrieve hash segments");
            }
            
            // ## Fill Common Data Elements of Struct
            LogDebug("[StructTransfer] Setting basic tag properties...");
            // MidsJtrsTag is a member that outlives each call, so these common fields are reset
            // every time. Otherwise a previous tag's values would leak into this one; the
            // keySelect cases below may overwrite Classification and Compartment again.
            MidsJtrsTag.InternalJTRSKeyId = 0;
            MidsJtrsTag.Classification = 10; // Unclassified (overridden by equipment profile)
            MidsJtrsTag.Compartment = 255; // No Compartments (overridden by equipment profile)
            MidsJtrsTag.UpdateCount = 0;
            MidsJtrsTag.JTRSKeyId = 0; // ## Deprecated
            LogDebug("[StructTransfer] Setting start time...");
            // Only the year, month and day are compared, so any time of day on 1 January 1970 also
            // produces a start time of 0.
            if (currentDate.Year == 1970 && currentDate.Month == 1 && currentDate.Day == 1) // Check to see if currentDate is default 1/1/1970
            {
                MidsJtrsTag.StartTime = 00000;
            }
            else
            {
                // The day count is byte-swapped so that BinaryWriter, which writes ints
                // little-endian, emits it big-endian. For example, 8000 (0x00001F40) gives bytes
                // 40 1F 00 00, reversed to 00 00 1F 40, read back as 0x401F0000 and written out as
                // 00 00 1F 40.
                var startTimeRaw = BitConverter.GetBytes(Convert.ToInt32(MissionAssist.DateSinceY2k(currentDate.ToString("MM/dd/yyyy"))));
                if (BitConverter.IsLittleEndian) Array.Reverse(startTimeRaw);
                MidsJtrsTag.StartTime = BinaryPrimitives.ReadInt32LittleEndian(startTimeRaw);
            }
            // A null EquipmentProfile, or a name that matches no case, falls through to the
            // L3Harris/default branch.
            string equipProfileName = EquipmentProfile?.Name ?? "L3Harris";
            LogDebug($"[StructTransfer] Equipment profile: {equipProfileName}");
            switch (equipProfileName)
            {
                // Collins/Raytheon fills the key-specific fields itself and then breaks to the
                // shared CRC and serialization steps.
                case "Collins/Raytheon":
                    // For Collins/Raytheon, ECU KEK ID is calculated in each keySelect case
                    // ## Initialize Array Elements to Zero...
                    if (MidsJtrsTag.WaveFormInstance == null || MidsJtrsTag.WaveFormInstance.Length != 16)
                        MidsJtrsTag.WaveFormInstance = new byte[16];
                    // These guards must run before the keySelect switch because ECUKekId and
                    // Register are filled element by element below. A null or shorter array would
                    // throw, and a longer one would leave stale trailing bytes in the output.
                    if (MidsJtrsTag.KeySlotReferenceId == null || MidsJtrsTag.KeySlotReferenceId.Length != 4)
                        MidsJtrsTag.KeySlotReferenceId = new byte[4];
                    if (MidsJtrsTag.ControlTagCRC == null || MidsJtrsTag.ControlTagCRC.Length != 2)
                        MidsJtrsTag.ControlTagCRC = new byte[2];
                    if (MidsJtrsTag.ECUKekId == null || MidsJtrsTag.ECUKekId.Length != 4)
                        MidsJtrsTag.ECUKekId = new byte[4];
                    if (MidsJtrsTag.ShortTitle == null || MidsJtrsTag.ShortTitle.Length != 24)
                        MidsJtrsTag.ShortTitle = new byte[24];
                    if (MidsJtrsTag.Edition == null || MidsJtrsTag.Edition.Length != 6)
                        MidsJtrsTag.Edition = new byte[6];
                    if (MidsJtrsTag.Register == null || MidsJtrsTag.Register.Length != 5)
                        MidsJtrsTag.Register = new byte[5];
                    if (MidsJtrsTag.TextField == null || MidsJtrsTag.TextField.Length != 16)
                        MidsJtrsTag.TextField = new byte[16];
                    if (MidsJtrsTag.OverallCRC == null || MidsJtrsTag.OverallCRC.Length != 4)
                        MidsJtrsTag.OverallCRC = new byte[4];
                    
                    #region KeySelect
                    // A keySelect outside 1–3 matches no case here, so the key-specific fields
                    // keep whatever values MidsJtrsTag held from an earlier call.
                    switch (keySelect)
                    {
                        case 1: // Long Term Session Key / BTEK
                            // CVLL that corresponds to WKEK is loaded in designated;
                            // CEC/equivalent crypto fill device.  CVLL T3CCCC traffic is encrypted
                            // with WKEK T3CCCC (SENDD INCLUDED)
                            // EKEK - same as keySelect 2...
                            MidsJtrsTag.KeyFunction = 12; // KEY-BTEK
                            MidsJtrsTag.CryptoControlMethod = BitMoving.ShiftLeft(1, 2); // AES128/256
                            MidsJtrsTag.Classification = 10; // === UNCLASSIFIED ===
                            MidsJtrsTag.Compartment = 255; // No Compartments
                            MidsJtrsTag.CEAAffiliation = (int)MidsJTRSCAffEnum.enMidsJTRSCEAAffAES; // === AES ===
                            // The WII value is chosen in this order: the override argument, then
                            // group.WIIValue, then empty. For example, wiiOverride "ABC" wins even
                            // when the group has its own value. The result is null-padded to 16
                            // characters before encoding.
                            MidsJtrsTag.WaveFormInstance = ascii.GetBytes(BitMoving.NullJustification('\0', wiiOverride ?? group.WIIValue ?? "", "left", 16));
                            // The CVLL uses the same precedence (cvllOverride, then
                            // group.MissionCVLL, then empty) and is padded to 4 characters.
                            MidsJtrsTag.KeySlotReferenceId = ascii.GetBytes(BitMoving.NullJustification('\0', cvllOverride ?? group.MissionCVLL ?? "", "left", 4));
                            MidsJtrsTag.WaveFormAffiliation = (int)ReceivedKeyProcessorApp.Models.WaveFormAfil.SDN; // === SDN ===
                            MidsJtrsTag.UpdateControlMethod = BitMoving.ShiftLeft(4, 2); // Direct Encryption; ## Originally had ... = 20; but the lower bit indicates byte counter so it should be ... = BitMoving.ShiftLeft(4, 2)
                            MidsJtrsTag.DataSource = 1; // White Bldr
                            // Calculate ECU KEK ID from WKEK
                            var hashInput = new byte[31];
                            // Missing WKEK title or edition becomes an empty string, so the hash
                            // then covers padding characters only, not an exception.
                            var wkekShortTitle = group.WKEKShortTitle?.NationalShortTitle ?? "";
                            var wkekEdition = group.WKEKEdition?.EditionName ?? "";
                            // Build hash input deterministically using ASCII bytes for shorttitle and edition
                            Array.Copy(ascii.GetBytes(BitMoving.NullJustification('\0', wkekShortTitle, "left", 24)), hashInput, 24);
                            // The hash input is laid out as bytes 0–23 for the short title, 24–29
                            // for the edition and 30 for the segment number. Array.Copy takes
                            // exactly 24 and 6 bytes, so a padded string longer than that is cut,
                            // and a shorter one makes Array.Copy throw.
                            Array.Copy(ascii.GetBytes(BitMoving.NullJustification('\0', wkekEdition, "left", 6)), 0, hashInput, 24, 6);
                            // Convert.ToByte throws OverflowException for a KekSegID outside
                            // 0–255. This line is outside the try block, so the exception reaches
                            // the caller instead of producing the 1-byte error result.
                            hashInput[30] = Convert.ToByte(KekSegID); // KEK Segment Number at position 30 (0-based)
                            
                            // Debug logging for hash input values
                            string hashInputHex = BitConverter.ToString(hashInput).Replace("-", "");
                            LogDebug($"[StructTransfer Collins BTEK] ECU KEK ID Hash Input: WKEKShortTitle='{wkekShortTitle}', WKEKEdition='{wkekEdition}', KekSegID={KekSegID}");
                            LogDebug($"[StructTransfer Collins BTEK] Hash Input Bytes (31): {hashInputHex}");
                            
                            // SHA1.HashData returns 20 bytes, so indexes 16–19 always exist.
                            byte[] hashResult = SHA1.HashData(hashInput);
                            
                            // Debug logging for hash result
                            string fullHash = BitConverter.ToString(hashResult).Replace("-", "");
                            LogDebug($"[StructTransfer Collins BTEK] SHA1 Hash (20 bytes): {fullHash}");
                            
                            // ## PER SME: Copy only bytes 16-19 from the hash (last 4 bytes) - no padding needed
                            // ECU KEK ID field is exactly 4 bytes
                            MidsJtrsTag.ECUKekId[0] = hashResult[16];
                            // These indexed writes rely on the guard above having made ECUKekId
                            // exactly 4 bytes.
                            MidsJtrsTag.ECUKekId[1] = hashResult[17];
                            MidsJtrsTag.ECUKekId[2] = hashResult[18];
                            MidsJtrsTag.ECUKekId[3] = hashResult[19];
                            
                            // Debug logging for final ECU KEK ID
                            string finalEcuKekId = BitConverter.ToString(MidsJtrsTag.ECUKekId).Replace("-", "");
                            LogDebug($"[StructTransfer Collins BTEK] ECU KEK ID (bytes 16-19): 0x{finalEcuKekId}");
                            
                            // The tag carries the BTEK short title, while the ECU KEK ID above was
                            // hashed from the WKEK title and edition.
                            MidsJtrsTag.ShortTitle = ascii.GetBytes(BitMoving.NullJustification('\0', group.BTEKShortTitle?.NationalShortTitle ?? "", "left", 24)); // BTEK NST
                            MidsJtrsTag.Edition = ascii.GetBytes(BitMoving.NullJustification('\0', edition?.EditionName ?? "", "left", 6)); // BTEK EditionName
                            // The register value is shifted left by 4 and laid out big-endian in
                            // bytes 1–4, with byte 0 zero. For example, on a little-endian host
                            // Register 3 becomes 0x30, GetBytes gives 30 00 00 00, and the field
                            // becomes 00 00 00 00 30.
                            var registerBytes = BitConverter.GetBytes((edition?.Register ?? 0) << 4);
                            MidsJtrsTag.Register[0] = 0;
                            MidsJtrsTag.Register[1] = registerBytes[3];
                            MidsJtrsTag.Register[2] = registerBytes[2];
                            MidsJtrsTag.Register[3] = registerBytes[1];
                            MidsJtrsTag.Register[4] = registerBytes[0];
                            // A null segment gives segment number 0; a number above 255 makes
                            // Convert.ToByte throw.
                            MidsJtrsTag.SegmentNumber = Convert.ToByte(segment?.Number ?? 0); // TEK Segment in Decimal
                            // Any null padding written here is turned into spaces after the
                            // switch, before the CRCs are computed.
                            MidsJtrsTag.TextField = ascii.GetBytes(BitMoving.NullJustification('\0', segment?.TextID ?? "", "left", 16));
                            break;
                        case 2: // Traffic Protection Key / EKEK
                            // For EKEK, Classification and Compartment are not set in this case,
                            // so they keep the defaults assigned before the profile switch.
                            MidsJtrsTag.KeyFunction = 17; // KekOrKeyEncryptionKey
                            MidsJtrsTag.CryptoControlMethod = BitMoving.ShiftLeft(3, 2); // AES256
                            MidsJtrsTag.CEAAffiliation = (int)MidsJTRSCAffEnum.enMidsJTRSCEAAffAES; // === AES ===
                            // EKEK carries no waveform instance or CVLL; both fields are filled
                            // from an empty string padded to their fixed widths.
                            MidsJtrsTag.WaveFormInstance = ascii.GetBytes(BitMoving.NullJustification('\0', string.Empty, "left", 16));
                            MidsJtrsTag.KeySlotReferenceId = ascii.GetBytes(BitMoving.NullJustification('\0', string.Empty, "left", 4));
                            MidsJtrsTag.WaveFormAffiliation = (int)WaveFormAfil.SDN; // === SDN ===
                            MidsJtrsTag.UpdateControlMethod = BitMoving.ShiftLeft(4, 2); // Direct Encryption; ## Originally had ... = 4; but the higher bit indicates software counter so it should be ... = BitMoving.ShiftLeft(4, 2)
                            MidsJtrsTag.DataSource = 1; // White Bldr
                            // Calculate ECU KEK ID from KS0 values
                            var hashInputKS0 = new byte[31];
                            var ks0ShortTitle = group.KS0ShortTitle?.NationalShortTitle ?? "";
                            var ks0Edition = group.KS0Edition?.EditionName ?? "";
                            // Build hash input deterministically using ASCII bytes for shorttitle and edition
                            Array.Copy(ascii.GetBytes(BitMoving.NullJustification('\0', ks0ShortTitle, "left", 24)), hashInputKS0, 24);
                            Array.Copy(ascii.GetBytes(BitMoving.NullJustification('\0', ks0Edition, "left", 6)), 0, hashInputKS0, 24, 6);
                            hashInputKS0[30] = Convert.ToByte(KekSegID); // KEK Segment Number at position 30 (0-based)
                            // The layout is the same as the BTEK hash, but the title and edition
                            // come from the group's KS0 selection, while the tag's ShortTitle
                            // below is the WKEK one.
                            var hashResultKS0 = SHA1.HashData(hashInputKS0);
                            
                            // ## PER SME: Copy only bytes 16-19 from the hash (last 4 bytes) - no padding needed
                            // ECU KEK ID field is exactly 4 bytes
                            MidsJtrsTag.ECUKekId[0] = hashResultKS0[16];
                            MidsJtrsTag.ECUKekId[1] = hashResultKS0[17];
                            MidsJtrsTag.ECUKekId[2] = hashResultKS0[18];
                            MidsJtrsTag.ECUKekId[3] = hashResultKS0[19];
                            // The edition name comes from the edition argument, not from
                            // group.WKEKEdition.
                            MidsJtrsTag.ShortTitle = ascii.GetBytes(BitMoving.NullJustification('\0', group.WKEKShortTitle?.NationalShortTitle ?? "", "left", 24)); // WKEK NST
                            MidsJtrsTag.Edition = ascii.GetBytes(BitMoving.NullJustification('\0', edition?.EditionName ?? "", "left", 6)); // WKEK EditionName
                            var registerBytes2 = BitConverter.GetBytes((edition?.Register ?? 0) << 4);
                            MidsJtrsTag.Register[0] = 0;
                            MidsJtrsTag.Register[1] = registerBytes2[3];
                            MidsJtrsTag.Register[2] = registerBytes2[2];
                            MidsJtrsTag.Register[3] = registerBytes2[1];
                            MidsJtrsTag.Register[4] = registerBytes2[0];
                            MidsJtrsTag.SegmentNumber = Convert.ToByte(segment?.Number ?? 0); // WKEK Segment in Decimal
                            MidsJtrsTag.TextField = ascii.GetBytes(BitMoving.NullJustification('\0', segment?.TextID ?? "", "left", 16));
                            break;
                        case 3: // PARIS / EFEK
                            // For EFEK on Collins/Raytheon the start time stays the value computed
                            // from currentDate above.
                            MidsJtrsTag.KeyFunction = 35; // KEY-EFEK
                            MidsJtrsTag.Classification = 10;            // === UNCLASSIFIED ===
                            MidsJtrsTag.Compartment = 255;              // No Compartments
                            MidsJtrsTag.CEAAffiliation = (int)MidsJTRSCAffEnum.enMidsJTRSCEAAffAES; // === AES ===
                            MidsJtrsTag.CryptoControlMethod = BitMoving.ShiftLeft(3, 2); // AES256
                            MidsJtrsTag.WaveFormInstance = ascii.GetBytes(BitMoving.NullJustification('\0', string.Empty, "left", 16));
                            MidsJtrsTag.KeySlotReferenceId = ascii.GetBytes(BitMoving.NullJustification('\0', string.Empty, "left", 4));

                            MidsJtrsTag.WaveFormAffiliation = (int)WaveFormAfil.SDN; // === SDN ===
                            MidsJtrsTag.UpdateControlMethod = BitMoving.ShiftLeft(4, 2); // Direct Encryption; ## Originally had ... = 4; but the higher bit indicates software counter so it should be ... = BitMoving.ShiftLeft(4, 2)
                            MidsJtrsTag.DataSource = 1; // WHITE OR BLACK

                            var hashInputKS0_3 = new byte[31];
                            var ks0ShortTitle3 = group.KS0ShortTitle?.NationalShortTitle ?? "";
                            var ks0Edition3 = group.KS0Edition?.EditionName ?? "";
                            // Build hash input deterministically using ASCII bytes for shorttitle and edition
                            Array.Copy(ascii.GetBytes(BitMoving.NullJustification('\0', ks0ShortTitle3, "left", 24)), hashInputKS0_3, 24);
                            Array.Copy(ascii.GetBytes(BitMoving.NullJustification('\0', ks0Edition3, "left", 6)), 0, hashInputKS0_3, 24, 6);
                            hashInputKS0_3[30] = Convert.ToByte(KekSegID); // KEK Segment Number at position 30 (0-based)

                            // ECU KEK ID field is exactly 4 bytes
                            MidsJtrsTag.ECUKekId[0] = 0;
                            // The ECU KEK ID is zero-filled for this key, so no hash bytes reach
                            // the field in this case.
                            MidsJtrsTag.ECUKekId[1] = 0;
                            MidsJtrsTag.ECUKekId[2] = 0;
                            MidsJtrsTag.ECUKekId[3] = 0;
                            // The short title comes from the group's KS0 selection, but the
                            // edition and segment come from the arguments.
                            MidsJtrsTag.ShortTitle = ascii.GetBytes(BitMoving.NullJustification('\0', group.KS0ShortTitle?.NationalShortTitle ?? "", "left", 24)); // KS0 NST
                            MidsJtrsTag.Edition = ascii.GetBytes(BitMoving.NullJustification('\0', edition?.EditionName ?? "", "left", 6)); // KS0 EditionName
                            var registerBytes3 = BitConverter.GetBytes((edition?.Register ?? 0) << 4);
                            MidsJtrsTag.Register[0] = 0;
                            MidsJtrsTag.Register[1] = registerBytes3[3];
                            MidsJtrsTag.Register[2] = registerBytes3[2];
                            MidsJtrsTag.Register[3] = registerBytes3[1];
                            MidsJtrsTag.Register[4] = registerBytes3[0];
                            MidsJtrsTag.SegmentNumber = Convert.ToByte(segment?.Number ?? 0); // KS0 Segment in Decimal
                            MidsJtrsTag.TextField = ascii.GetBytes(BitMoving.NullJustification('\0', segment?.TextID ?? "", "left", 16));
                            break;
                    }
                    #endregion KeySelect
                    // Falls out of the profile switch to the shared TextField, CRC and
                    // serialization steps.
                    break;
                // The AN/PRC-161 branch returns from every path inside it, so it never reaches the
                // shared CRC and serialization code or uses the fields set above.
                case "AN/PRC-161":
                    LogDebug("[StructTransfer] Processing AN/PRC-161 equipment profile using template-based generation");
                    // The template names map keySelect 1, 2, 4 and 5. Key 3, which the other
                    // profiles handle, maps to null here and takes the unknown-key path.
                    string templateProfileName = keySelect switch
                    {
                        1 => "AN/PRC-161 BTEK",
                        2 => "AN/PRC-161 EKEK",
                        4 => "AN/PRC-161 MKEK",
                        5 => "AN/PRC-161 EFEK",
                        _ => null
                    };

                    if (!string.IsNullOrEmpty(templateProfileName))
                    {
                        LogDebug($"[StructTransfer] Generating tag from template: {templateProfileName}");
                        // The async generator is awaited synchronously with
                        // GetAwaiter().GetResult(), so the calling thread blocks until it
                        // finishes. Any exception it raises is rethrown as the original exception,
                        // not wrapped in an AggregateException.
                        var tagBytes = GenerateANPRC161TagFromTemplateAsync(templateProfileName, edition, segment, group, 
                            encryptionType, currentDate, wiiOverride, cvllOverride).GetAwaiter().GetResult();
                        
                        // Only a non-null result of exactly 103 bytes is inspected further;
                        // anything else is treated as a failure.
                        if (tagBytes != null && tagBytes.Length == 103)
                        {
                            // Check if the tag is all zeros (which indicates an error)
                            bool isAllZeros = true;
                            // The scan stops at the first non-zero byte, because an all-zero
                            // buffer is what signals a generator failure.
                            for (int i = 0; i < tagBytes.Length; i++)
                            {
                                if (tagBytes[i] != 0)
                                {
                                    isAllZeros = false;
                                    break;
                                }
                            }
                            
                            if (isAllZeros)
                            {
                                LogDebug($"[StructTransfer] Generated {templateProfileName} tag is all zeros - template generation failed");
                                // Every AN/PRC-161 failure returns a new 103-byte zero array, so a
                                // caller sees the same shape whether generation failed or the key
                                // was unmapped.
                                return new byte[103];
                            }
                            else
                            {
                                LogDebug($"[StructTransfer] Successfully generated {templateProfileName} tag (103 bytes)");
                                // The template bytes are returned as produced; no CRC is
                                // recomputed for them here.
                                return tagBytes;
                            }
                        }
                        else
                        {
                            LogDebug($"[StructTransfer] Failed to generate {templateProfileName} tag - tagBytes is null or wrong length");
                            return new byte[103]; // Return empty to prevent further processing
                        }
                    }
                    LogDebug($"[StructTransfer] Unknown keySelect for AN/PRC-161: {keySelect}");
                    // Reached when keySelect maps to no template (for example 3), and it returns
                    // the same 103 zero bytes as a failed generation.
                    return new byte[103];
                // The L3Harris branch is also the fallback for any unrecognized profile name.
                case "L3Harris":
                default:
                    // Ensure all array fields are properly initialized before CRC calculation
                    if (MidsJtrsTag.WaveFormInstance == null || MidsJtrsTag.WaveFormInstance.Length != 16)
                        MidsJtrsTag.WaveFormInstance = new byte[16];
                    // As in the Collins branch, these guards make the indexed ECUKekId and
                    // Register writes below safe, and they must precede the switch.
                    if (MidsJtrsTag.KeySlotReferenceId == null || MidsJtrsTag.KeySlotReferenceId.Length != 4)
                        MidsJtrsTag.KeySlotReferenceId = new byte[4];
                    if (MidsJtrsTag.ControlTagCRC == null || MidsJtrsTag.ControlTagCRC.Length != 2)
                        MidsJtrsTag.ControlTagCRC = new byte[2];
                    if (MidsJtrsTag.ECUKekId == null || MidsJtrsTag.ECUKekId.Length != 4)
                        MidsJtrsTag.ECUKekId = new byte[4];
                    if (MidsJtrsTag.ShortTitle == null || MidsJtrsTag.ShortTitle.Length != 24)
                        MidsJtrsTag.ShortTitle = new byte[24];
                    if (MidsJtrsTag.Edition == null || MidsJtrsTag.Edition.Length != 6)
                        MidsJtrsTag.Edition = new byte[6];
                    if (MidsJtrsTag.Register == null || MidsJtrsTag.Register.Length != 5)
                        MidsJtrsTag.Register = new byte[5];
                    if (MidsJtrsTag.TextField == null || MidsJtrsTag.TextField.Length != 16)
                        MidsJtrsTag.TextField = new byte[16];
                    if (MidsJtrsTag.OverallCRC == null || MidsJtrsTag.OverallCRC.Length != 4)
                        MidsJtrsTag.OverallCRC = new byte[4];
                    // A keySelect outside 1–3 again leaves the key-specific fields from the
                    // previous call in place.
                    switch (keySelect)
                    {
                        case 1: // Long Term Session Key / BTEK
                            MidsJtrsTag.KeyFunction = 12; // KEY-BTEK
                            MidsJtrsTag.CryptoControlMethod = BitMoving.ShiftLeft(1, 2); // AES128/256
                            MidsJtrsTag.Classification = 10; // === UNCLASSIFIED ===
                            MidsJtrsTag.Compartment = 255; // No Compartments
                            MidsJtrsTag.CEAAffiliation = (int)MidsJTRSCAffEnum.enMidsJTRSCEAAffAES; // === AES ===
                            // BTEK here takes the same override precedence and padding as in the
                            // Collins branch.
                            MidsJtrsTag.WaveFormInstance = ascii.GetBytes(BitMoving.NullJustification('\0', wiiOverride ?? group.WIIValue ?? "", "left", 16));
                            MidsJtrsTag.KeySlotReferenceId = ascii.GetBytes(BitMoving.NullJustification('\0', cvllOverride ?? group.MissionCVLL ?? "", "left", 4));
                            MidsJtrsTag.WaveFormAffiliation = (int)ReceivedKeyProcessorApp.Models.WaveFormAfil.SDN; // === SDN ===
                            MidsJtrsTag.UpdateControlMethod = BitMoving.ShiftLeft(4, 2); // Direct Encryption; ## Originally had ... = 20; but the lower bit indicates byte counter so it should be ... = BitMoving.ShiftLeft(4, 2)
                            MidsJtrsTag.DataSource = 1; // White Bldr
                            // Calculate ECU KEK ID from WKEK
                            var hashInput = new byte[31];
                            // Prepare deterministic ASCII-padded byte arrays for ShortTitle and Edition
                            var wkekShortTitle = group.WKEKShortTitle?.NationalShortTitle ?? "";
                            var wkekEdition = group.WKEKEdition?.EditionName ?? "";
                            Array.Copy(ascii.GetBytes(BitMoving.NullJustification('\0', wkekShortTitle, "left", 24)), hashInput, 24);
                            Array.Copy(ascii.GetBytes(BitMoving.NullJustification('\0', wkekEdition, "left", 6)), 0, hashInput, 24, 6);
                            hashInput[30] = Convert.ToByte(KekSegID); // KEK Segment Number at position 30 (0-based)
                            // This ECU KEK ID uses the same WKEK hash layout and last-four-byte
                            // selection as the Collins BTEK case, without the debug logging.
                            var hashResult = SHA1.HashData(hashInput);
                            // ## PER SME: Copy only bytes 16-19 from the hash (last 4 bytes) - no padding needed
                            // ECU KEK ID field is exactly 4 bytes
                            MidsJtrsTag.ECUKekId[0] = hashResult[16];
                            MidsJtrsTag.ECUKekId[1] = hashResult[17];
                            MidsJtrsTag.ECUKekId[2] = hashResult[18];
                            MidsJtrsTag.ECUKekId[3] = hashResult[19];
                            MidsJtrsTag.ShortTitle = ascii.GetBytes(BitMoving.NullJustification('\0', group.BTEKShortTitle?.NationalShortTitle ?? "", "left", 24)); // BTEK NST
                            MidsJtrsTag.Edition = ascii.GetBytes(BitMoving.NullJustification('\0', edition?.EditionName ?? "", "left", 6)); // BTEK EditionName
                            var registerBytes = BitConverter.GetBytes((edition?.Register ?? 0) << 4);
                            MidsJtrsTag.Register[0] = 0;
                            MidsJtrsTag.Register[1] = registerBytes[3];
                            MidsJtrsTag.Register[2] = registerBytes[2];
                            MidsJtrsTag.Register[3] = registerBytes[1];
                            MidsJtrsTag.Register[4] = registerBytes[0];
                            MidsJtrsTag.SegmentNumber = Convert.ToByte(segment?.Number ?? 0); // TEK Segment in Decimal
                            MidsJtrsTag.TextField = ascii.GetBytes(BitMoving.NullJustification('\0', segment?.TextID ?? "", "left", 16));
                            break;
                        case 2: // Traffic Protection Key / EKEK
                            // L3Harris EKEK differs from Collins in its CEA affiliation, waveform
                            // affiliation and update control values, and it zero-fills the ECU KEK
                            // ID instead of hashing KS0 values.
                            MidsJtrsTag.KeyFunction = 17; // KekOrKeyEncryptionKey
                            MidsJtrsTag.CryptoControlMethod = BitMoving.ShiftLeft(3, 2); // AES256
                            MidsJtrsTag.CEAAffiliation = 228; // === Other === ## PER SME
                            MidsJtrsTag.WaveFormInstance = ascii.GetBytes(BitMoving.NullJustification('\0', string.Empty, "left", 16));
                            MidsJtrsTag.KeySlotReferenceId = ascii.GetBytes(BitMoving.NullJustification('\0', string.Empty, "left", 4));
                            MidsJtrsTag.WaveFormAffiliation = 255; // === Other === ## PER SME
                            // The update control here is ShiftLeft(4, 0), unlike the ShiftLeft(4,
                            // 2) used by every other case in both profiles.
                            MidsJtrsTag.UpdateControlMethod = BitMoving.ShiftLeft(4, 0); // Direct Encryption; ## Originally had ... = 4; but the higher bit indicates software counter so it should be ... = BitMoving.ShiftLeft(4, 0)
                            MidsJtrsTag.DataSource = 1; // White Bldr
                            var hashInputWKEK = new byte[31];
                            // Prepare deterministic ASCII-padded byte arrays for ShortTitle and Edition
                            var wkekShortTitle2 = group.WKEKShortTitle?.NationalShortTitle ?? "";
                            var wkekEdition2 = group.WKEKEdition?.EditionName ?? "";
                            Array.Copy(ascii.GetBytes(BitMoving.NullJustification('\0', wkekShortTitle2, "left", 24)), hashInputWKEK, 24);
                            Array.Copy(ascii.GetBytes(BitMoving.NullJustification('\0', wkekEdition2, "left", 6)), 0, hashInputWKEK, 24, 6);
                            hashInputWKEK[30] = Convert.ToByte(KekSegID); // KEK Segment Number at position 30 (0-based)
                            // ECU KEK ID field is exactly 4 bytes
                            MidsJtrsTag.ECUKekId[0] = 0;
                            // The ECU KEK ID for this key is written as four zero bytes.
                            MidsJtrsTag.ECUKekId[1] = 0;
                            MidsJtrsTag.ECUKekId[2] = 0;
                            MidsJtrsTag.ECUKekId[3] = 0;
                            // The short title is the WKEK one, but the edition name comes from the
                            // edition argument.
                            MidsJtrsTag.ShortTitle = ascii.GetBytes(BitMoving.NullJustification('\0', group.WKEKShortTitle?.NationalShortTitle ?? "", "left", 24)); // WKEK NST
                            MidsJtrsTag.Edition = ascii.GetBytes(BitMoving.NullJustification('\0', edition?.EditionName ?? "", "left", 6)); // WKEK EditionName
                            var registerBytes2 = BitConverter.GetBytes((edition?.Register ?? 0) << 4);
                            MidsJtrsTag.Register[0] = 0;
                            MidsJtrsTag.Register[1] = registerBytes2[3];
                            MidsJtrsTag.Register[2] = registerBytes2[2];
                            MidsJtrsTag.Register[3] = registerBytes2[1];
                            MidsJtrsTag.Register[4] = registerBytes2[0];
                            MidsJtrsTag.SegmentNumber = Convert.ToByte(segment?.Number ?? 0); // WKEK Segment in Decimal
                            MidsJtrsTag.TextField = ascii.GetBytes(BitMoving.NullJustification('\0', segment?.TextID ?? "", "left", 16));
                            break;
                        // L3Harris EFEK is the one case that replaces the start time computed
                        // before the profile switch.
                        case 3: // PARIS / EFEK
                            MidsJtrsTag.KeyFunction = 35; // KEY-EFEK
                            MidsJtrsTag.Classification = 10; // === UNCLASSIFIED ===
                            MidsJtrsTag.Compartment = 255; // No Compartments
                            MidsJtrsTag.CEAAffiliation = (int)MidsJTRSCAffEnum.enMidsJTRSCEAAffAES;
                            MidsJtrsTag.CryptoControlMethod = BitMoving.ShiftLeft(3, 2); // AES256
                            MidsJtrsTag.WaveFormInstance = ascii.GetBytes(BitMoving.NullJustification('\0', string.Empty, "left", 16));
                            MidsJtrsTag.KeySlotReferenceId = ascii.GetBytes(BitMoving.NullJustification('\0', string.Empty, "left", 4));
                            // The replacement is derived from the StartDate member and the segment
                            // number through AddSegToMonth, not from currentDate. A null segment
                            // counts as 0, and the same byte swap as above makes the value
                            // serialize big-endian.
                            var segStartTimeRaw = BitConverter.GetBytes(Convert.ToInt32(MissionAssist.AddSegToMonth(StartDate, segment?.Number ?? 0)));
                            if (BitConverter.IsLittleEndian) Array.Reverse(segStartTimeRaw);
                            MidsJtrsTag.StartTime = BinaryPrimitives.ReadInt32LittleEndian(segStartTimeRaw);
                            MidsJtrsTag.WaveFormAffiliation = (int)WaveFormAfil.SDN; // === SDN ===
                            MidsJtrsTag.UpdateControlMethod = BitMoving.ShiftLeft(4, 2); // Direct Encryption; ## Originally had ... = 4; but the higher bit indicates software counter so it should be ... = BitMoving.ShiftLeft(4, 2)
                            MidsJtrsTag.DataSource = 1; // WHITE OR BLACK
                            var hashInputKS0 = new byte[31];
                            // Prepare deterministic ASCII-padded byte arrays for ShortTitle and Edition
                            var ks0ShortTitle = group.KS0ShortTitle?.NationalShortTitle ?? "";
                            var ks0Edition = group.KS0Edition?.EditionName ?? "";
                            Array.Copy(ascii.GetBytes(BitMoving.NullJustification('\0', ks0ShortTitle, "left", 24)), hashInputKS0, 24);
                            Array.Copy(ascii.GetBytes(BitMoving.NullJustification('\0', ks0Edition, "left", 6)), 0, hashInputKS0, 24, 6);
                            hashInputKS0[30] = Convert.ToByte(KekSegID); // KEK Segment Number at position 30 (0-based)
                            // ECU KEK ID field is exactly 4 bytes
                            MidsJtrsTag.ECUKekId[0] = 0;
                            // The ECU KEK ID is written as four zero bytes, as in the Collins EFEK
                            // case.
                            MidsJtrsTag.ECUKekId[1] = 0;
                            MidsJtrsTag.ECUKekId[2] = 0;
                            MidsJtrsTag.ECUKekId[3] = 0;
                            // The KS0 short title is paired with the edition and segment passed in
                            // as arguments.
                            MidsJtrsTag.ShortTitle = ascii.GetBytes(BitMoving.NullJustification('\0', group.KS0ShortTitle?.NationalShortTitle ?? "", "left", 24)); // KS0 NST
                            MidsJtrsTag.Edition = ascii.GetBytes(BitMoving.NullJustification('\0', edition?.EditionName ?? "", "left", 6)); // KS0 EditionName
                            var registerBytes3 = BitConverter.GetBytes((edition?.Register ?? 0) << 4);
                            MidsJtrsTag.Register[0] = 0;
                            MidsJtrsTag.Register[1] = registerBytes3[3];
                            MidsJtrsTag.Register[2] = registerBytes3[2];
                            MidsJtrsTag.Register[3] = registerBytes3[1];
                            MidsJtrsTag.Register[4] = registerBytes3[0];
                            MidsJtrsTag.SegmentNumber = Convert.ToByte(segment?.Number ?? 0); // KS0 Segment in Decimal
                            MidsJtrsTag.TextField = ascii.GetBytes(BitMoving.NullJustification('\0', segment?.TextID ?? "", "left", 16));
                            break;
                    }
                    // Continues to the shared steps below, like the Collins branch.
                    break;
            }
            // A length of -1 in these messages means the field is null. A null array would make
            // the matching writer.Write call throw, which lands in the catch block.
            LogDebug($"[StructTransfer] Before CRC - WaveFormInstance length: {MidsJtrsTag.WaveFormInstance?.Length ?? -1}");
            LogDebug($"[StructTransfer] Before CRC - KeySlotReferenceId length: {MidsJtrsTag.KeySlotReferenceId?.Length ?? -1}");
            LogDebug($"[StructTransfer] Before CRC - ControlTagCRC length: {MidsJtrsTag.ControlTagCRC?.Length ?? -1}");
            LogDebug($"[StructTransfer] Before CRC - ECUKekId length: {MidsJtrsTag.ECUKekId?.Length ?? -1}");
            LogDebug($"[StructTransfer] Before CRC - ShortTitle length: {MidsJtrsTag.ShortTitle?.Length ?? -1}");
            LogDebug($"[StructTransfer] Before CRC - Edition length: {MidsJtrsTag.Edition?.Length ?? -1}");
            LogDebug($"[StructTransfer] Before CRC - Register length: {MidsJtrsTag.Register?.Length ?? -1}");
            LogDebug($"[StructTransfer] Before CRC - TextField length: {MidsJtrsTag.TextField?.Length ?? -1}");
            LogDebug($"[StructTransfer] Before CRC - OverallCRC length: {MidsJtrsTag.OverallCRC?.Length ?? -1}");
            
            // Ensure TextField contains ASCII spaces, not null bytes
            if (MidsJtrsTag.TextField != null)
            {
                // Null bytes in TextField are replaced with spaces before the CRCs, so both
                // checksums cover the bytes that are actually sent. The CRC16 is also stored
                // before the CRC32 because ControlTagCRC lies inside the overall CRC's range.
                for (int i = 0; i < MidsJtrsTag.TextField.Length; i++)
                {
                    if (MidsJtrsTag.TextField[i] == 0)
                        MidsJtrsTag.TextField[i] = 32; // Set null bytes to ASCII space
                }
            }
            
            // Use correct CRC calculation methods per InterOp specification
            // Control Tag CRC covers parameter bytes 0-36 (InternalJTRSKeyId through UpdateCount)
            MidsJtrsTag.ControlTagCRC = MissionAssist.CRC16Calc(MidsJtrsTag, 0, 36);
            
            // Overall CRC covers all parameter bytes 0-99 (InternalJTRSKeyId through TextField)
            MidsJtrsTag.OverallCRC = MissionAssist.CRC32Calc(MidsJtrsTag, 0, 99);

            // ## Convert the data into appropriate byte[array] to be sent to the serial port and mil bus
            #region Try Block
            try
            {
                // Fields are written in tag order. The writer is disposed, which flushes it,
                // before ToArray, and MemoryStream.ToArray still works on a closed stream.
                using (MemoryStream stream = new MemoryStream())
                {
                    // The ASCII encoding only affects char and string writes; every string field
                    // here is already a byte array.
                    using (BinaryWriter writer = new BinaryWriter(stream, Encoding.ASCII))
                    {
                        writer.Write(MidsJtrsTag.InternalJTRSKeyId);
                        writer.Write(MidsJtrsTag.KeyFunction);
                        writer.Write(MidsJtrsTag.Classification);
                        writer.Write(MidsJtrsTag.Compartment);
                        writer.Write(MidsJtrsTag.CEAAffiliation);
                        // BinaryWriter.Write(byte[]) emits the raw bytes with no length prefix, so
                        // each array's length defines its field width on the wire.
                        writer.Write(MidsJtrsTag.WaveFormInstance);
                        writer.Write(MidsJtrsTag.KeySlotReferenceId);
                        // StartTime was byte-swapped earlier, so the little-endian int write puts
                        // its bytes on the wire in big-endian order.
                        writer.Write(MidsJtrsTag.StartTime);
                        writer.Write(MidsJtrsTag.CryptoControlMethod);
                        writer.Write(MidsJtrsTag.WaveFormAffiliation);
                        writer.Write(MidsJtrsTag.UpdateControlMethod);
                        writer.Write(MidsJtrsTag.UpdateCount);
                        // The control-tag CRC sits right after UpdateCount, which ends the range
                        // it covers.
                        writer.Write(MidsJtrsTag.ControlTagCRC);
                        writer.Write(MidsJtrsTag.JTRSKeyId);
                        writer.Write(MidsJtrsTag.DataSource);
                        writer.Write(MidsJtrsTag.ECUKekId);
                        writer.Write(MidsJtrsTag.ShortTitle);
                        writer.Write(MidsJtrsTag.Edition);
                        writer.Write(MidsJtrsTag.Register);
                        writer.Write(MidsJtrsTag.SegmentNumber);
                        writer.Write(MidsJtrsTag.TextField);
                        // The overall CRC is the last field written; nothing follows it in the
                        // buffer.
                        writer.Write(MidsJtrsTag.OverallCRC);
                    }
                    // The returned array is the complete serialized tag for the Collins/Raytheon
                    // and L3Harris/default branches.
                    return stream.ToArray();
                }
                #endregion Try Block
                #region Catch Block
            }
            catch (Exception err)
            {
                // Any exception while writing, such as a null array field, is logged as its full
                // text.
                LogDebug(err.ToString());
            }
            #endregion Catch Block
            // A 1-byte array is returned when serialization fails. That sets it apart by length
            // from the empty result for a null edition and the 103-byte AN/PRC-161 results.
            return new byte[1];
        }
        
    }
}
