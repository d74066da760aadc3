/*
 * Builds encoded key tags from database templates and exports a mission's key folders to disk.
 * GenerateANPRC161TagFromTemplateAsync loads one named template and deserializes its control and
 * extension field lists. For BTEK templates it also patches some control fields in place. It then
 * fills a resolution context from the group, edition and segment, resolves placeholders, builds
 * the tag and sets its start time before encoding it. CDcreateFromMissionGroups checks the output
 * directory and clears an existing mission folder after confirmation. It then creates
 * profile-specific subfolders and hands every mission group to ProcessMissionGroup, summing file
 * counts and threading one KeysManifest through all calls before storing it in
 * _exportKeysManifest.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.EntityFrameworkCore;
using ReceivedKeyProcessorApp.Core.Contracts;
using ReceivedKeyProcessorApp.Core.Models;
using ReceivedKeyProcessorApp.Domain.Entities;
using ReceivedKeyProcessorApp.Domain.Models;
using ReceivedKeyProcessorApp.Infrastructure.Data;
using ReceivedKeyProcessorApp.Models;
using ReceivedKeyProcessorApp.Services;
using System.Collections.ObjectModel;
using System.IO;
using System.Text.Json;

namespace ReceivedKeyProcessorApp.ViewModels;

public partial class MissionPlanViewModel : ObservableObject
{
    /// <summary>
    /// Returns the encoded tag bytes. A missing template is not treated as an error and yields a
    /// 103-byte array of zeros, while every later failure is logged and rethrown.
    /// </summary>
    private async Task<byte[]> GenerateANPRC161TagFromTemplateAsync(string templateName, Edition edition, Segment segment, MissionGroupViewModel group, string encryptionType, DateTime currentDate, string? wiiOverride = null, string? cvllOverride = null)
    {
        try
        {
            // A fresh context is opened per call and disposed when the method returns, so no
            // tracked entities outlive a single tag.
            using var dbContext = new KeyContext();
            var template = await dbContext.MIDSJTRSTagTemplates.FirstOrDefaultAsync(t => t.TemplateName == templateName);
            if (template == null)
            {
                LogDebug($"[GenerateANPRC161TagFromTemplate] Template not found: {templateName}");
                return new byte[103];
            }

            LogDebug($"[GenerateANPRC161TagFromTemplate] Using template: {templateName}");

            var controlFields = System.Text.Json.JsonSerializer.Deserialize<List<MIDSJTRSTemplateField>>(template.ControlTagFieldsJson);
            var extensionFields = System.Text.Json.JsonSerializer.Deserialize<List<MIDSJTRSTemplateField>>(template.ExtensionTagFieldsJson);

            // Only template names containing "BTEK" get control fields overwritten before
            // resolution. An override argument wins over the group value, both being null gives an
            // empty string, and a field absent from the template is simply skipped.
            if (templateName.Contains("BTEK"))
            {
                var wiiField = controlFields.FirstOrDefault(f => f.FieldName == "Waveform Instance ID");
                if (wiiField != null)
                {
                    wiiField.Value = BitMoving.NullJustification('\0', wiiOverride ?? group.WIIValue ?? "", "left", 16);
                    LogDebug($"[GenerateANPRC161TagFromTemplate] Overriding WII: {wiiField.Value}");
                }

                var cvllField = controlFields.FirstOrDefault(f => f.FieldName == "Key Slot Reference ID");
                if (cvllField != null)
                {
                    cvllField.Value = BitMoving.NullJustification('\0', cvllOverride ?? group.MissionCVLL ?? "", "left", 4);
                    LogDebug($"[GenerateANPRC161TagFromTemplate] Overriding CVLL: {cvllField.Value}");
                }

                var ceaAffiliationField = controlFields.FirstOrDefault(f => f.FieldName == "CEA Affiliation");
                if (ceaAffiliationField != null)
                {
                    // The comparison is exact and case-sensitive, so any other encryption type,
                    // including "aes" or null, yields "0xA2".
                    ceaAffiliationField.Value = encryptionType == "AES" ? "0xE4" : "0xA2";
                    LogDebug($"[GenerateANPRC161TagFromTemplate] Overriding CEA Affiliation: {ceaAffiliationField.Value}");
                }
            }

            // Unlike the BTEK patching above, a null or empty WII or CVLL here leaves the context
            // property at its default instead of setting an empty string.
            var context = new PlaceholderResolutionService.ResolutionContext();
            var wiiValue = wiiOverride ?? group.WIIValue;
            if (!string.IsNullOrEmpty(wiiValue)) 
                context.WaveformInstanceId = wiiValue;

            var cvllValue = cvllOverride ?? group.MissionCVLL;
            if (!string.IsNullOrEmpty(cvllValue)) 
                context.KeySlotReferenceId = cvllValue;

            // BTEK is tested first; any other name containing "KEK" takes the WKEK short title. If
            // the matching short title is null, ShortTitle stays unset.
            if (templateName.Contains("BTEK") && group.BTEKShortTitle != null)
            {
                context.ShortTitle = group.BTEKShortTitle.NationalShortTitle;
                LogDebug($"[GenerateANPRC161TagFromTemplate] Using BTEK ShortTitle: {context.ShortTitle}");
            }
            else if (templateName.Contains("KEK") && group.WKEKShortTitle != null)
            {
                context.ShortTitle = group.WKEKShortTitle.NationalShortTitle;
                LogDebug($"[GenerateANPRC161TagFromTemplate] Using KEK ShortTitle: {context.ShortTitle}");
            }

            // With no edition the context keeps its defaults; a null Register inside an edition
            // becomes 0.
            if (edition != null)
            {
                context.Edition = edition?.EditionName ?? "";
                context.EffectiveDateOfKey = edition?.EffectiveDate ?? "";
                context.Register = edition?.Register ?? 0;
                LogDebug($"[GenerateANPRC161TagFromTemplate] Edition: {context.Edition}, EffectiveDate: {context.EffectiveDateOfKey}, Register: {context.Register}");
            }

            if (segment != null)
            {
                context.SegmentNumber = segment.Number;
                context.TagDS1001TextField = segment.TextID;
                LogDebug($"[GenerateANPRC161TagFromTemplate] SegmentNumber: {context.SegmentNumber}, TextID: {context.TagDS1001TextField}");
                // Only the key's length is logged, never its content.
                if (segment.EncryptedKey != null && !string.IsNullOrEmpty(segment.EncryptedKey))
                    LogDebug($"[GenerateANPRC161TagFromTemplate] EncryptedKey length: {segment.EncryptedKey.Length}");
                else
                    LogDebug($"[GenerateANPRC161TagFromTemplate] EncryptedKey is null or empty");
            }

            // Null-forgiving operators assume both JSON columns deserialize to lists; a null
            // result ends up in the catch below.
            var resolvedControlFields = _placeholderService.ResolvePlaceholders(controlFields!, context);
            // The resolved lists, not the deserialized originals, feed the tag builder, which also
            // receives the raw edition and segment, either of which may be null.
            var resolvedExtensionFields = _placeholderService.ResolvePlaceholders(extensionFields!, context);

            var tag = MIDSJTRSTagGenerationService.BuildTagFromFields(resolvedControlFields, resolvedExtensionFields, edition, segment);
            // 1970-01-01 acts as a marker for a zero start time; only year, month and day are
            // compared, so any time on that day matches. Any other date, e.g. 5 March 2024, is
            // formatted as "03/05/2024" for DateSinceY2k, whose result goes through
            // Convert.ToInt32 before the uint cast.
            if (currentDate.Year == 1970 && currentDate.Month == 1 && currentDate.Day == 1)
                tag.ControlTag.KeyEffectivity.StartTime = 0;
            else
                tag.ControlTag.KeyEffectivity.StartTime = (uint)Convert.ToInt32(MissionAssist.DateSinceY2k(currentDate.ToString("MM/dd/yyyy")));

            var encodedTag = _tagDecoder.Encode(tag);
            LogDebug($"[GenerateANPRC161TagFromTemplate] Successfully generated tag from template: {templateName}");
            LogDebug($"[GenerateANPRC161TagFromTemplate] Tag length: {encodedTag.Length}");

            return encodedTag;
        }
        catch (Exception ex)
        {
            LogDebug($"[GenerateANPRC161TagFromTemplate] Error: {ex.Message}");
            // Any exception, including JSON parse failures or a null field list, is passed on, so
            // the caller writes no file for the key.
            throw;
        }
    }

    /// <summary>
    /// Synchronous UI entry point: every early exit shows a message box, and the summary box
    /// appears only after all groups are processed.
    /// </summary>
    public void CDcreateFromMissionGroups()
    {
        LogDebug($"[CDcreateFromMissionGroups] Starting export...");
        LogDebug($"[CDcreateFromMissionGroups] MissionName: {MissionName ?? "null"}");
        LogDebug($"[CDcreateFromMissionGroups] FileOutput: {FileOutput ?? "null"}");
        LogDebug($"[CDcreateFromMissionGroups] EquipmentProfile: {EquipmentProfile?.Name ?? "null"}");
        LogDebug($"[CDcreateFromMissionGroups] MissionGroups count: {MissionGroups?.Count ?? 0}");
        
        // A null or blank output path stops the export before any file-system change.
        var baseDirectory = FileOutput ?? "";
        if (string.IsNullOrWhiteSpace(baseDirectory))
        {
            LogDebug("[CDcreateFromMissionGroups] Output directory is empty");
            System.Windows.MessageBox.Show($"Please select an output directory before exporting.",
                                           "Warning!",
                                           System.Windows.MessageBoxButton.OK,
                                           System.Windows.MessageBoxImage.Warning);
            return;
        }
        
        // Spaces become underscores, e.g. "Alpha Bravo" gives "Alpha_Bravo". A null mission name
        // gives an empty folder name, so files go straight into the output directory.
        string missionFolder = MissionName?.Replace(" ", "_") ?? "";
        LogDebug($"[CDcreateFromMissionGroups] Creating base directory: {baseDirectory}\\{missionFolder}");
        
        var baseDir = new DirectoryInfo(Path.Combine(baseDirectory, missionFolder + "\\"));
        
        // An existing mission folder is removed entirely after confirmation, so nothing from a
        // previous export survives; declining or a failed delete aborts with nothing written.
        // Without a mission folder name the output directory itself is never removed.
        if (baseDir.Exists && !string.IsNullOrWhiteSpace(missionFolder))
        {
            LogDebug("[CDcreateFromMissionGroups] Mission folder already exists, prompting user...");
            var result = System.Windows.MessageBox.Show($"The mission folder '{MissionName}' already exists in the output directory. Do you want to overwrite it?", "Mission Folder Exists", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question);
            if (result == System.Windows.MessageBoxResult.No)
            {
                return;
            }
            try
            {
                LogDebug("[CDcreateFromMissionGroups] Deleting existing mission folder...");
                baseDir.Delete(true);
            }
            catch (Exception ex)
            {
                LogDebug($"[CDcreateFromMissionGroups] Failed to delete existing mission folder", ex);
                System.Windows.MessageBox.Show($"Failed to delete existing mission folder: {ex.Message}", "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                return;
            }
        }

        // A null profile falls back to the L3Harris layout. The mission folder is only created as
        // a side effect of CreateSubdirectory, so an unrecognised profile name creates no folders
        // here.
        string profileName = EquipmentProfile?.Name ?? "L3Harris";

        LogDebug($"[CDcreateFromMissionGroups] Creating directories for profile: {profileName}");
        
        switch (profileName)
        {
            case "Collins/Raytheon":
                baseDir.CreateSubdirectory("BTEK");
                baseDir.CreateSubdirectory("KS0");
                baseDir.CreateSubdirectory("WBKEK");
                break;
            case "L3Harris":
                baseDir.CreateSubdirectory("BTEK");
                baseDir.CreateSubdirectory("WKEK");
                break;
            case "AN/PRC-161":
                baseDir.CreateSubdirectory("BTEK");
                baseDir.CreateSubdirectory("KEK");
                baseDir.CreateSubdirectory("MKEK");
                baseDir.CreateSubdirectory("EFEK");
                baseDir.CreateSubdirectory("GPS");
                break;
        }

        // keysManifest is passed by ref so each ProcessMissionGroup call can add to it or replace
        // it; whatever instance remains after the loop is the one stored.
        int totalFilesCreated = 0;
        var keysManifest = new KeysManifest();
        // A null MissionGroups collection is replaced by an empty one, so the export still
        // completes and reports zero files.
        foreach (var group in MissionGroups ?? new ObservableCollection<MissionGroupViewModel>())
        {
            totalFilesCreated += ProcessMissionGroup(group, baseDir, ref keysManifest);
        }

        _exportKeysManifest = keysManifest;

        // The Yes/No flags only report whether any group has that edition set, not whether files
        // were written for it. Folders such as KEK, MKEK, EFEK or GPS are not listed.
        string exportMessage = $"Export completed to: {baseDir.FullName}\n\n" +
                              $"Files created: {totalFilesCreated}\n\n" +
                              $"BTEK: {(MissionGroups?.Any(g => g.BTEKEdition != null) == true ? "Yes" : "No")}\n" +
                              $"WKEK: {(MissionGroups?.Any(g => g.WKEKEdition != null) == true ? "Yes" : "No")}\n" +
                              $"KS0: {(MissionGroups?.Any(g => g.KS0Edition != null) == true ? "Yes" : "No")}\n\n" +
                              $"Check the logs for details.";
        
        System.Windows.MessageBox.Show(exportMessage, "Export Status", 
                              System.Windows.MessageBoxButton.OK, 
                              System.Windows.MessageBoxImage.Information);
    }
    
}
