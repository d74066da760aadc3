/*
 * Drives the ECU Manager screen. An ECU instance is chosen, its catalog locations are loaded into
 * row view models, and each row's key, KEK, template, WII and decrypt-location edits are routed
 * through the FillKeyToEcuActions handlers into EcuManagerService. Tag reviews, per-location fills
 * and issues, and whole-instance fills, issues and LNKS fills build their bytes with the same
 * generation services. Transfers write those bytes to a temporary file, send it through load.exe
 * under the hardware lock when one is registered, and then zeroize the file. SelectedInstance is
 * the shared state most methods read, and changing it reloads locations and configurations.
 */
using System.Windows;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Xml.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.EntityFrameworkCore;
using ReceivedKeyProcessorApp.Application.Contracts.Services;
using ReceivedKeyProcessorApp.Domain.Entities;
using ReceivedKeyProcessorApp.Domain.Models;
using ReceivedKeyProcessorApp.Infrastructure.Data;
using ReceivedKeyProcessorApp.Models;
using ReceivedKeyProcessorApp.Services;
using ReceivedKeyProcessorApp.Views;

namespace ReceivedKeyProcessorApp.ViewModels;

/// <summary>
/// ECU Manager - per-location key assignment, tag review, fill/issue and export for ECU
/// instances. The Template column holds the equipment's connected equipment templates:
/// picking a template re-sets the location's WII from the ECU instance unless the location
/// carries its own override.
/// </summary>
public partial class EcuManagerViewModel : ObservableObject
{
    /// <summary>
    /// Handles instances, assignments, key states, WII values and configurations. Most handlers
    /// below call it, often on a worker thread through Task.Run.
    /// </summary>
    private readonly EcuManagerService _ecuService;
    private readonly MIDSJTRSTagTemplateService _templateService;
    private readonly MIDSJTRSTagGenerationService _generationService;
    private readonly FDUExportService _fduExportService;
    private readonly LoadExeService _loadExeService;
    /// <summary>
    /// Built once in the constructor and handed to every EcuLocationRowViewModel, so each row's UI
    /// action calls back into the matching Handle method of this view model.
    /// </summary>
    private readonly FillKeyToEcuActions _actions; // shared per-row commands

    /// <summary>The selected ECU instance.</summary>
    [ObservableProperty] private EcuInstance? _selectedInstance;

    /// <summary>
    /// Filled by ReloadInstancesAsync, which clears and refills it. The objects are replaced on
    /// each reload, so code that needs the same instance afterwards finds it again by id.
    /// </summary>
    [ObservableProperty] private ObservableCollection<EcuInstance> _instances = [];
    /// <summary>
    /// One row per assignment of SelectedInstance. LoadLocationsAsync rebuilds it from scratch and
    /// clears it when no instance is selected.
    /// </summary>
    [ObservableProperty] private ObservableCollection<EcuLocationRowViewModel> _locations = [];
    /// <summary>
    /// Copied from EcuCatalog.EquipmentTypes by ReloadEquipmentTypes. SelectedEquipmentType starts
    /// at the first entry, or empty when the catalog lists none.
    /// </summary>
    [ObservableProperty] private ObservableCollection<string> _availableEquipmentTypes = [];
    [ObservableProperty] private string _selectedEquipmentType = string.Empty;

    [ObservableProperty] private EcuConfiguration? _selectedConfiguration;
    /// <summary>
    /// Configurations for the selected instance's equipment type. ReloadSavedConfigurationsAsync
    /// refetches them when the instance changes and after a save or delete.
    /// </summary>
    [ObservableProperty] private ObservableCollection<EcuConfiguration> _savedConfigurations = [];
    [ObservableProperty] private string _newConfigurationName = string.Empty;

    /// <summary>
    /// Output pane lines. Only AddOutput appends to it, and it does so through the dispatcher.
    /// </summary>
    [ObservableProperty] private ObservableCollection<string> _listboxResults = [];
    [ObservableProperty] private string _statusMessage = string.Empty;
    /// <summary>
    /// Templates whose kind matches the instance (TR or MIDS) and whose name maps back to the
    /// instance's equipment type. Every row's Template column is filled from this list.
    /// </summary>
    private List<MIDSJTRSTagTemplate> _allTemplatesForInstance = [];

    /// <summary>Key choices shared by all location rows.</summary>
    public EcuKeyChoiceCollection SharedKeys { get; }

    [ObservableProperty] private string _instanceInfo = string.Empty;
    /// <summary>
    /// Bound to the instance WII box. OnInstanceWiiChanged saves each edit unless _suppressWiiSave
    /// is set.
    /// </summary>
    [ObservableProperty] private string _instanceWii = string.Empty;
    /// <summary>
    /// Set while LoadLocationsAsync builds rows and cleared in its finally block.
    /// </summary>
    private bool _isLoading;
    /// <summary>
    /// Set around programmatic writes to InstanceWii, so OnInstanceWiiChanged does not save a value
    /// that came from the database or from an error revert.
    /// </summary>
    private bool _suppressWiiSave;
    /// <summary>
    /// Set around the programmatic reselection of a configuration right after it is saved.
    /// </summary>
    private bool _isLoadingConfigurations;

    /// <summary>
    /// SharedKeys starts empty; LoadKeyChoices fills it on each location load. The action bundle
    /// binds each row command to one private handler of this class.
    /// </summary>
    public EcuManagerViewModel(
        EcuManagerService ecuService,
        MIDSJTRSTagTemplateService templateService,
        MIDSJTRSTagGenerationService generationService,
        FDUExportService fduExportService,
        LoadExeService loadExeService)
    {
        _ecuService = ecuService;
        _templateService = templateService;
        _generationService = generationService;
        _fduExportService = fduExportService;
        _loadExeService = loadExeService;
        SharedKeys = new EcuKeyChoiceCollection();
        _actions = new FillKeyToEcuActions
        {
            SetTemplate = HandleSetTemplate,
            PickKey = HandlePickKey,
            PickKek = HandlePickKek,
            ClearKek = HandleClearKek,
            ReviewTag = HandleReviewTag,
            ClearAssignment = HandleClearAssignment,
            SetWiiOverride = HandleSetWiiOverride,
            SetDecryptLocOverride = HandleSetDecryptLocOverride,
            FillToEcuAsync = HandleFillToEcuAsync,
            SendToSklAsync = HandleSendToSklAsync
        };
    }

    /// <summary>
    /// HasInstance is computed, so OnSelectedInstanceChanged raises its change notification by
    /// hand.
    /// </summary>
    public bool HasInstance => SelectedInstance != null;

    partial void OnSelectedInstanceChanged(EcuInstance? value)
    {
        // Shows the equipment type and the creation time converted to local time, or empty when
        // nothing is selected.
        InstanceInfo = value != null
            ? $"ECU Type: {value.EquipmentType}    Created: {value.CreatedAt.ToLocalTime():yyyy-MM-dd HH:mm}"
            : string.Empty;
        // The flag keeps this programmatic copy of the stored WII from being saved back through
        // OnInstanceWiiChanged.
        _suppressWiiSave = true;
        InstanceWii = value?.WiiValue ?? string.Empty;
        _suppressWiiSave = false;
        OnPropertyChanged(nameof(HasInstance));
        // CanFillToLnks depends on the equipment type, so the command must re-query its
        // availability after the instance changes.
        FillToLnksCommand.NotifyCanExecuteChanged();
        // Both loads start without being awaited. They run concurrently and report their own
        // failures through StatusMessage.
        _ = LoadLocationsAsync();
        _ = ReloadSavedConfigurationsAsync();
    }

    /// <summary>
    /// Saves a WII the user typed. The service returns an error string instead of throwing for a
    /// rejected value; in that case the box is blanked with saving suppressed and the message is
    /// shown.
    /// </summary>
    partial void OnInstanceWiiChanged(string value)
    {
        if (_suppressWiiSave || SelectedInstance == null) return;

        var instance = SelectedInstance;
        var instanceId = SelectedInstance.EcuInstanceId;
        var equipmentType = SelectedInstance.EquipmentType;
        // The save runs off the UI thread. The instance, id and equipment type are captured first
        // because SelectedInstance may change before the save completes.
        Task.Run(() =>
        {
            var error = _ecuService.SetInstanceWii(instanceId, value);
            // The result is applied on the UI thread because it touches bound properties and the
            // Locations rows.
            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (!string.IsNullOrEmpty(error))
                {
                    StatusMessage = error;
                    _suppressWiiSave = true;
                    InstanceWii = string.Empty;
                    _suppressWiiSave = false;
                    return;
                }
                // Fill Entire ECU and the exports read the WII from the instance (stored trimmed).
                instance.WiiValue = value.Trim();
                StatusMessage = $"WII '{value}' set for '{equipmentType}' R-locations.";
                // Every row's inherited WII is refreshed. WII locations show the new value when it
                // is non-empty; other rows, or an empty value, fall back to the template's own WII
                // display.
                foreach (var row in Locations)
                    row.SetInheritedWii(EcuManagerService.IsWiiLocation(row.Location) && value.Length > 0
                        ? value : TemplateWiiDisplay(row.SelectedTemplate));
            }));
        });
    }

    public async Task InitializeAsync()
    {
        // Startup order: equipment types first, then instances. The instance reload selects the
        // first instance and, through OnSelectedInstanceChanged, loads its locations.
        // Configurations are then reloaded once more at the end.
        ReloadEquipmentTypes();
        await ReloadInstancesAsync();
        await ReloadSavedConfigurationsAsync();
    }

    private void ReloadEquipmentTypes()
    {
        AvailableEquipmentTypes.Clear();
        foreach (var type in EcuCatalog.EquipmentTypes)
            AvailableEquipmentTypes.Add(type);
        SelectedEquipmentType = AvailableEquipmentTypes.FirstOrDefault() ?? string.Empty;
    }

    [RelayCommand]
    private async Task ReloadInstancesAsync()
    {
        try
        {
            // The query runs on a worker thread. The collection is updated after the await, back
            // on the UI context.
            var instances = await Task.Run(() => _ecuService.GetInstances());
            Instances.Clear();
            foreach (var instance in instances) Instances.Add(instance);
            // An existing selection is kept. Only when nothing is selected (the first load, or
            // after DeleteInstanceAsync clears it) does the first instance become selected, which
            // triggers OnSelectedInstanceChanged.
            SelectedInstance ??= Instances.FirstOrDefault();
        }
        catch (Exception ex)
        {
            StatusMessage = "Error loading ECU instances: " + ex.Message;
        }
    }

    /// <summary>Inline validation message for the new-instance box (null when valid).</summary>
    public string? ValidateNewInstanceName(string name)
    {
        // The checks run on the trimmed name in this order: empty, longer than 16 characters, then
        // an exact case-sensitive match with a loaded instance name. For example, '  ABC  ' is
        // checked as 'ABC', and 'abc' does not collide with an existing 'ABC'.
        name = name.Trim();
        if (name.Length == 0) return "Enter a name for the new ECU instance.";
        if (name.Length > 16)
            return "The ECU name must be at most 16 characters (SKL UAS limit).";
        if (Instances.Any(i => string.Equals(i.Name, name, StringComparison.Ordinal)))
            return $"This equipment name is already in use - an ECU instance named '{name}' exists. Choose a different name.";
        return null;
    }

    public async Task CreateInstanceAsync(string name, string equipmentType)
    {
        // Only the empty check is made here; the length and duplicate rules live in
        // ValidateNewInstanceName. Any exception from the service ends up in StatusMessage.
        if (name.Length == 0) { StatusMessage = "Enter a name for the new ECU instance."; return; }

        try
        {
            var instance = await Task.Run(() => _ecuService.CreateInstance(name, equipmentType));
            StatusMessage = $"ECU '{name}' created with the default {instance.EquipmentType} configuration.";
            AddOutput($"ECU instance '{name}' ({instance.EquipmentType}) created with the default configuration.");
            // The reload replaces the Instances objects, so the new instance is found again by id.
            // Selecting it triggers the location and configuration loads.
            await ReloadInstancesAsync();
            SelectedInstance = Instances.FirstOrDefault(i => i.EcuInstanceId == instance.EcuInstanceId);
        }
        catch (Exception ex)
        {
            StatusMessage = ex.Message;
        }
    }

    [RelayCommand]
    private async Task DeleteInstanceAsync()
    {
        if (SelectedInstance == null) return;
        // The name and id are read before the await because SelectedInstance is cleared
        // afterwards. Clearing it before the reload lets ReloadInstancesAsync select the first
        // remaining instance.
        var name = SelectedInstance.Name;
        try
        {
            var id = SelectedInstance.EcuInstanceId;
            await Task.Run(() => _ecuService.DeleteInstance(id));
            AddOutput($"ECU instance '{name}' deleted.");
            SelectedInstance = null;
            await ReloadInstancesAsync();
            StatusMessage = $"ECU '{name}' deleted.";
        }
        catch (Exception ex)
        {
            StatusMessage = "Error deleting ECU: " + ex.Message;
        }
    }

    /// <summary>
    /// (Re)loads the selected instance's locations: the assignments are reconciled with the
    /// catalog, the Template column is refreshed with the equipment's connected equipment
    /// templates and the per-location key states are rebuilt from the assignments.
    /// </summary>
    private async Task LoadLocationsAsync()
    {
        // With no instance selected, the grid is emptied and nothing else is touched.
        if (SelectedInstance == null)
        {
            Locations.Clear();
            return;
        }

        try
        {
            var instanceId = SelectedInstance.EcuInstanceId;
            // Reconciliation runs first, so the assignments read below already match the catalog's
            // locations for the equipment type.
            await Task.Run(() => _ecuService.EnsureAssignmentsMatchCatalog(instanceId));
            _isLoading = true;
            // The instance is captured so that a selection change during the awaits below cannot
            // mix two instances' data into one grid.
            var instance = SelectedInstance;
            var id = instance.EcuInstanceId;
            var assignments = await Task.Run(() => _ecuService.GetAssignments(id));
            var allTemplates = await _templateService.GetAllTemplatesOfAllKindsAsync();
            // TR-tag equipment shows only TR templates and all other equipment shows MIDS
            // templates. Either list is then narrowed to templates whose name maps,
            // case-insensitively, to this equipment type.
            var isTrEquipment = EcuCatalog.TrTagEquipment.Contains(instance.EquipmentType);
            var templateKind = isTrEquipment ? "TR" : "MIDS";
            _allTemplatesForInstance = allTemplates
                .Where(t => t.TemplateKind == templateKind)
                .Where(t => GetEquipmentForTemplate(t.TemplateName)
                    .Equals(instance.EquipmentType, StringComparison.OrdinalIgnoreCase))
                .ToList();
            // Refills SharedKeys, which every row's key picker reads.
            await Task.Run(() => LoadKeyChoices());
            var keyStates = await Task.Run(() => _ecuService.GetKeyStates(id));

            Locations.Clear();
            foreach (var assignment in assignments)
            {
                var tagType = EcuCatalog.TagTypeOf(instance.EquipmentType, assignment.Location);
                // Each row gets the shared key list, the action bundle and ReportRowError. A KEK
                // can be associated only on MIDS JTRS or IFF locations that the catalog allows,
                // and the decrypt-location column applies only to IFF black locations.
                var row = new EcuLocationRowViewModel(SharedKeys, _actions, ReportRowError)
                {
                    AssignmentId = assignment.AssignmentId,
                    Location = assignment.Location,
                    Description = EcuCatalog.GetLocationDescription(instance.EquipmentType, assignment.Location),
                    LocationNumber = assignment.LocationNumber,
                    KeyType = assignment.KeyType,
                    TagType = tagType,
                    CanHaveKek = (tagType == "MIDS JTRS" || tagType == "IFF") && EcuCatalog.CanAssociateKek(assignment.Location),
                    CanHaveDecryptLoc = tagType == "IFF" && EcuCatalog.IsIffBlackLocation(assignment.Location),
                    RestrictionHint = DescribeRestriction(instance.EquipmentType, assignment.Location)
                };
                foreach (var t in _allTemplatesForInstance) row.Templates.Add(t);
                // The Silently setters fill the row without firing its change handlers, so loading
                // does not call back into HandleSetTemplate or the key handlers and write to the
                // database. A template id missing from the filtered list leaves the row with no
                // template.
                row.SetTemplateSilently(_allTemplatesForInstance.FirstOrDefault(t => t.TemplateId == assignment.TemplateId));
                row.SetKeySilently(keyStates.FirstOrDefault(s => s.Assignment.AssignmentId == assignment.AssignmentId));
                // Inherited WII: the instance WII when it is non-empty and the equipment is
                // TR-tagged or the location is a WII location; otherwise the template's own WII
                // display. The stored per-location override is passed alongside it.
                row.SetWiiState(assignment.WiiOverride,
                    instance.WiiValue.Length > 0 && (isTrEquipment || EcuManagerService.IsWiiLocation(assignment.Location))
                        ? instance.WiiValue
                        : TemplateWiiDisplay(row.SelectedTemplate));
                // The decrypt-location override is available on the IFF black-TEK locations.
                row.SetDecryptLocState(assignment.DecryptLocation, string.Empty);
                Locations.Add(row);
            }

            // Computed decrypt locations are filled in without warning pop-ups during a load. The
            // key and KEK handlers pass true instead.
            RefreshIffDecryptLocs(reportWarnings: false);
            StatusMessage = $"{Locations.Count} locations loaded for '{instance.Name}'.";
        }
        catch (Exception ex)
        {
            StatusMessage = "Error loading locations: " + ex.Message;
        }
        finally
        {
            // Cleared even when the load fails.
            _isLoading = false;
        }
    }

    /// <summary>SKL UAS restrictions hint for a location.</summary>
    private static string? DescribeRestriction(string equipmentType, string location)
    {
        // The catalog entry is looked up case-insensitively. An unknown equipment type or location
        // gives a null restriction, which falls through to the default hint like any restriction
        // the switch does not list.
        var restriction = EcuCatalog.GetLocations(equipmentType)
            ?.FirstOrDefault(l => string.Equals(l.Location, location, StringComparison.OrdinalIgnoreCase))
            ?.Restriction;
        return restriction switch
        {
            EcuRestriction.OneSegmentAndLocation => "Restricted: one key, one location (SKL UAS rule)",
            EcuRestriction.OneLocationOnly => "Restricted: only location without other keys (SKL UAS rule)",
            EcuRestriction.OneSegmentOnly => "One key per location",
            _ => "One key per location; re-assign allowed"
        };
    }

    private List<EcuKeyChoice> LoadKeyChoices()
    {
        // Uses its own KeyContext because LoadLocationsAsync calls this on a worker thread.
        // Missing edition or short-title data becomes 0 or an empty string in the choice.
        using var context = new KeyContext();
        var keys = context.Segments
            .Include(s => s.Edition).ThenInclude(e => e.ShortTitle)
            .OrderBy(s => s.Edition.ShortTitle.NationalShortTitle)
            .ThenBy(s => s.Edition.EditionName)
            .ThenBy(s => s.Number)
            .AsEnumerable()
            .Select(s => new EcuKeyChoice(
                s.SegmentId,
                s.Edition?.ShortTitle?.ShortTitleId ?? 0,
                s.EditionId,
                s.Edition?.ShortTitle?.NationalShortTitle ?? "",
                s.Edition?.EditionName ?? "",
                s.Number,
                s.KeyType))
            .ToList();

        // Both shared lists are replaced in place rather than swapped, so rows holding SharedKeys
        // see the new contents.
        SharedKeys.List.Clear();
        SharedKeys.List.AddRange(keys);
        SharedKeys.ShortTitles.Clear();
        // Distinct keeps first-seen order, so the short titles stay in the query's sort order.
        SharedKeys.ShortTitles.AddRange(keys.Select(k => k.ShortTitle).Distinct());
        return keys;
    }

    /// <summary>Maps a template name back to its equipment type (templates are named '&lt;equipment&gt; &lt;location&gt;').</summary>
    private string GetEquipmentForTemplate(string templateName)
    {
        // Exact catalog names are tried first, MIDS JTRS specs before TR specs, compared
        // case-insensitively; the first match wins. A name found in neither falls back to
        // everything before the last space: 'ABC X1' gives 'ABC'. A name with no space, or whose
        // only space is at index 0, is returned whole.
        foreach (var spec in MidsJtrsTemplateCatalog.BuildSpecs())
            if (string.Equals(MidsJtrsTemplateCatalog.TemplateName(spec), templateName, StringComparison.OrdinalIgnoreCase))
                return spec.Equipment;
        foreach (var spec in TrTagTemplateCatalog.BuildSpecs())
            if (string.Equals(TrTagTemplateCatalog.TemplateName(spec), templateName, StringComparison.OrdinalIgnoreCase))
                return spec.Equipment;

        // Fall back to splitting off the last word (the location code).
        var lastSpace = templateName.LastIndexOf(' ');
        return lastSpace > 0 ? templateName[..lastSpace] : templateName;
    }

    /// <summary>
    /// Called when a row's template is picked. The template is saved first, and only after that
    /// succeeds is the row's inherited WII recomputed; a row with its own WII override keeps it. A
    /// service exception leaves the row as the user set it and shows the error.
    /// </summary>
    private void HandleSetTemplate(EcuLocationRowViewModel row, MIDSJTRSTagTemplate template)
    {
        try
        {
            _ecuService.SetAssignmentTemplate(row.AssignmentId, template.TemplateId);
            AddOutput($"[{row.Location}] template set to '{template.TemplateName}'.");
            StatusMessage = $"[{row.Location}] template set to '{template.TemplateName}'.";

            // A new template is a new default state: the WII is (re)set from the ECU
            // instance unless the row carries a specific override.
            if (SelectedInstance != null && !row.IsWiiOverridden)
            {
                row.SetInheritedWii(EcuManagerService.IsWiiLocation(row.Location) && SelectedInstance.WiiValue.Length > 0
                    ? SelectedInstance.WiiValue : TemplateWiiDisplay(template));
            }
        }
        catch (Exception ex)
        {
            StatusMessage = "Error setting template: " + ex.Message;
        }
    }

    /// <summary>
    /// async void because it is invoked as a row action delegate; the try/catch keeps exceptions
    /// from escaping to the dispatcher. The current selection is read fresh from the service to
    /// seed the picker.
    /// </summary>
    private async void HandlePickKey(EcuLocationRowViewModel row)
    {
        try
        {
            var state = _ecuService.GetKeyStates(SelectedInstance?.EcuInstanceId ?? 0)
                .FirstOrDefault(s => s.Assignment.AssignmentId == row.AssignmentId);
            var current = state?.Selection;

            // The picker gets a copy of the shared key list. Its owner is the first window in
            // Application.Windows, so the dialog stays modal over it.
            var picker = new EcuKeyPickerDialog(SharedKeys.List.ToList(), current, kekMode: false)
            {
                Owner = System.Windows.Application.Current.Windows.OfType<Window>().FirstOrDefault()
            };
            if (picker.ShowDialog() != true) return;

            var selection = picker.Selection;
            // AssignKey reports a rejected selection as an error string. In that case the row's
            // key display is cleared and the rejection is logged.
            var error = await Task.Run(() => _ecuService.AssignKey(row.AssignmentId, selection, null));
            if (!string.IsNullOrEmpty(error))
            {
                row.SetKeySilently(null);
                StatusMessage = "[" + row.Location + "] " + error;
                AddOutput("[" + row.Location + "] assignment rejected: " + error);
                return;
            }

            // The row's state is rebuilt locally from the accepted selection instead of being
            // reloaded from the service. It keeps the KEK that was associated before.
            row.SetKeySilently(new EcuLocationKeyState(
                new EcuLocationAssignment { AssignmentId = row.AssignmentId }, selection) { KekSelection = state?.KekSelection });
            StatusMessage = $"[{row.Location}] key '{selection.Summary}' assigned.";
            AddOutput($"[{row.Location}] key '{selection.Summary}' assigned.");
            // A new key can change a black-TEK location's computed decrypt location, so the values
            // are recomputed with warnings shown.
            RefreshIffDecryptLocs(reportWarnings: true);
        }
        catch (Exception ex)
        {
            StatusMessage = "Error assigning key: " + ex.Message;
        }
    }

    private void HandlePickKek(EcuLocationRowViewModel row)
    {
        try
        {
            // A KEK is associated with an assigned key, so rows without a key are refused before
            // any dialog opens.
            if (!row.HasKey)
            {
                StatusMessage = "[" + row.Location + "] assign a key first, then associate a KEK with it.";
                AddOutput("[" + row.Location + "] assign a key first, then associate a KEK with it.");
                return;
            }

            var state = _ecuService.GetKeyStates(SelectedInstance?.EcuInstanceId ?? 0)
                .FirstOrDefault(s => s.Assignment.AssignmentId == row.AssignmentId);
            var picker = new EcuKeyPickerDialog(SharedKeys.List.ToList(), state?.KekSelection, kekMode: true)
            {
                Owner = System.Windows.Application.Current.Windows.OfType<Window>().FirstOrDefault()
            };
            if (picker.ShowDialog() != true) return;

            var kek = picker.Selection;
            // An empty picker selection is sent to the service as well and means the association
            // is cleared; the row then shows no KEK.
            string? error = _ecuService.AssignKek(row.AssignmentId, kek);
            if (!string.IsNullOrEmpty(error))
            {
                row.SetKekSilently(null);
                StatusMessage = "[" + row.Location + "] " + error;
                AddOutput("[" + row.Location + "] KEK association rejected: " + error);
                return;
            }

            row.SetKekSilently(kek.IsEmpty ? null : kek);
            StatusMessage = kek.IsEmpty
                ? "[" + row.Location + "] KEK association cleared."
                : $"[{row.Location}] KEK '{kek.Summary}' associated with '{row.KeySummary}'.";
            AddOutput(kek.IsEmpty
                ? "[" + row.Location + "] KEK association cleared."
                : $"[{row.Location}] KEK '{kek.Summary}' associated with '{row.KeySummary}'.");
            // The instance's KEK slots feed IffDecryptLocationResolver, so changing a KEK can move
            // the black-TEK decrypt locations.
            RefreshIffDecryptLocs(reportWarnings: true);
        }
        catch (Exception ex)
        {
            StatusMessage = "Error associating the KEK: " + ex.Message;
        }
    }

    private void HandleClearKek(EcuLocationRowViewModel row)
    {
        try
        {
            // An empty EcuKeySelection is the clear request, the same value HandlePickKek treats
            // as clearing the association.
            _ecuService.AssignKek(row.AssignmentId, new EcuKeySelection());
            row.SetKekSilently(null);
            StatusMessage = "[" + row.Location + "] KEK association cleared.";
            AddOutput("[" + row.Location + "] KEK association cleared.");
        }
        catch (Exception ex)
        {
            StatusMessage = "Error clearing the KEK association: " + ex.Message;
        }
    }

    /// <summary>
    /// Shows the resulting MIDS JTRS tag (or IFF / TR tag) for every segment assigned
    /// to the location, using identical generation code to the fill/issue path.
    /// </summary>
    private async void HandleReviewTag(EcuLocationRowViewModel row)
    {
        try
        {
            // IFF and TR rows have their own review builders. Only MIDS JTRS-style rows get past
            // these checks, and those need a template.
            if (row.TagType == "IFF")
            {
                await HandleReviewIffTag(row);
                return;
            }
            if (row.TagType == "TR")
            {
                await HandleReviewTrTag(row);
                return;
            }
            if (row.SelectedTemplate == null)
            {
                StatusMessage = "[" + row.Location + "] no template assigned - the location carries no MIDS JTRS tag (" + row.TagType + ").";
                AddOutput("[" + row.Location + "] Tag review: no MIDS JTRS tag (" + row.TagType + ").");
                return;
            }

            // The WII comes from the same GetEffectiveWii call that BuildLocationFillBytesAsync
            // uses, so the review shows what a fill would send.
            var effectiveWii = EcuManagerService.GetEffectiveWii(
                SelectedInstance?.EquipmentType ?? string.Empty, row.Location,
                SelectedInstance?.WiiValue, row.RowWii);
            var assignmentId = row.AssignmentId;
            var segments = await Task.Run(() => _ecuService.GetAssignedSegments(assignmentId));

            var sb = new StringBuilder();
            sb.AppendLine($"Location:  {row.Location}   ({row.Description})");
            sb.AppendLine($"Template:  {row.SelectedTemplate.TemplateName}");
            sb.AppendLine($"Key:       {(row.HasKey ? row.KeySummary : "(none assigned - template defaults shown)")}");
            sb.AppendLine($"WII:       {(effectiveWii.Length > 0 ? effectiveWii : "(template value / all-zeros)")}");
            sb.AppendLine();

            var reviewed = new List<Segment>();
            // With no segments, a single section shows the template defaults. With segments, there
            // is one section per segment and no defaults section.
            if (segments.Count == 0)
                await AppendTagSectionAsync(sb, row, null, effectiveWii);
            foreach (var segment in segments)
            {
                await AppendTagSectionAsync(sb, row, segment, effectiveWii);
                reviewed.Add(segment);
            }

            // Each reviewed segment counts a fixed 103 bytes plus its key material. For example,
            // two segments with 32 key bytes each give 2 × (103 + 32) = 270 bytes. No total is
            // printed when nothing is assigned.
            if (reviewed.Count > 0)
                sb.AppendLine($"Total fill content: {reviewed.Sum(s => 103 + FillKeyToEcuViewModel.ExtractKeyMaterialBytesPublic(s.EncryptedKey).Length)} bytes.");

            new EcuTagReviewDialog("MIDS JTRS Tag - " + row.Location, sb.ToString())
            {
                Owner = System.Windows.Application.Current.Windows.OfType<Window>().FirstOrDefault()
            }.ShowDialog();
        }
        catch (Exception ex)
        {
            StatusMessage = "Error reviewing the tag: " + ex.Message;
        }
    }

    /// <summary>
    /// IFF tag review: resolves the segment's decrypt location with the same code the
    /// fill/issue path uses and shows the DS-100(1) tag structure and the IFF fill content.
    /// </summary>
    private async Task HandleReviewIffTag(EcuLocationRowViewModel row)
    {
        var instance = SelectedInstance!;
        // The segments and the instance's KEK slots are loaded on worker threads before the text
        // is built.
        var segments = await Task.Run(() => _ecuService.GetAssignedSegments(row.AssignmentId));
        var kekSlots = await Task.Run(() => _ecuService.GetIffKekSlots(instance.EcuInstanceId));
        var decoder = new DS100_1_TagDecoder();

        var sb = new StringBuilder();
        sb.AppendLine($"Location:  {row.Location}   ({row.Description})");
        sb.AppendLine($"Equipment: {instance.EquipmentType}   (key type byte {EcuCatalog.IffKeyLocationType(row.Location)})");
        sb.AppendLine($"Key:       {(row.HasKey ? row.KeySummary : "(none assigned)")}");
        sb.AppendLine();
        if (segments.Count == 0)
            sb.AppendLine("No key assigned - nothing to review.");

        foreach (var segment in segments)
        {
            var shortTitle = segment.Edition?.ShortTitle?.NationalShortTitle ?? segment.EncryptorShortTitle ?? "?";
            var edition = segment.Edition?.EditionName ?? segment.EncryptorEdition ?? "?";
            sb.AppendLine($"--- {shortTitle} {edition} seg {segment.Number} ---");

            // Only black locations resolve a decrypt location, using the row's override when one
            // is set; every other location shows 0.
            int decryptLoc = 0;
            if (EcuCatalog.IsIffBlackLocation(row.Location))
            {
                // The segment's own effective date is used first; when that parse yields null, the
                // edition's effective date is used instead.
                var segDate = FDUExportService.ParseSegmentDate(segment.SegmentEffectiveDate)
                    ?? FDUExportService.ParseSegmentDate(segment.Edition?.EffectiveDate);
                var decResult = IffDecryptLocationResolver.Resolve(segDate, kekSlots, row.DecryptLocOverride);
                decryptLoc = decResult.Location;
                if (decResult.Warning != null)
                    sb.AppendLine($"WARNING: {decResult.Warning}");
            }
            sb.AppendLine($"Decrypt location: {decryptLoc}");

            // The DS-100(1) tag is created and decoded for display only. The review shows both it
            // and the separately built IFF tag.
            sb.AppendLine(decoder.DisplayTagStructure(_fduExportService.CreateDS100Tag(segment), null, null));

            var iffTag = _fduExportService.BuildIffTag(segment,
                EcuCatalog.IffKeyLocationType(row.Location), (byte)decryptLoc);
            // Bytes 32 to 37 of the built tag are read back as key type, decrypt location, month,
            // day and a two-byte big-endian year. For example, bytes 0x01 and 0x02 at positions 36
            // and 37 give 0x0102 = 258.
            var effMonth = iffTag[34]; var effDay = iffTag[35]; var effYear = (iffTag[36] << 8) | iffTag[37];
            sb.AppendLine($"Host data: key type {iffTag[32]}, decrypt location {iffTag[33]}, " +
                          $"effective date {effMonth:D2}-{effDay:D2}-{effYear:D4}");
            sb.AppendLine($"Generated IFF tag ({iffTag.Length} bytes):");
            sb.AppendLine(EcuTagReviewDialog.FormatHex(iffTag));

            var keyBytes = FillKeyToEcuViewModel.ExtractKeyMaterialBytesPublic(segment.EncryptedKey);
            // A segment with a TextID adds 16 bytes to the reported fill content. For example, a
            // 40-byte tag, 32 key bytes and a TextID report 88 bytes.
            var textIdFillBytes = string.IsNullOrEmpty(segment.TextID) ? 0 : 16;
            sb.AppendLine($"Key material: {keyBytes.Length} bytes; fill content {iffTag.Length + keyBytes.Length + textIdFillBytes} bytes.");
            sb.AppendLine();
        }

        new EcuTagReviewDialog("IFF Tag - " + row.Location, sb.ToString())
        {
            Owner = System.Windows.Application.Current.Windows.OfType<Window>().FirstOrDefault()
        }.ShowDialog();
    }

    /// <summary>
    /// TR tag review: resolves template + key segment with the same code the fill/issue
    /// path uses and shows the TR fill content.
    /// </summary>
    private async Task HandleReviewTrTag(EcuLocationRowViewModel row)
    {
        var instance = SelectedInstance!;
        var segments = await Task.Run(() => _ecuService.GetAssignedSegments(row.AssignmentId));

        var sb = new StringBuilder();
        sb.AppendLine($"Location:  {row.Location}   ({row.Description})");
        sb.AppendLine($"Equipment: {instance.EquipmentType}   (TR tag - carried in the key data)");
        sb.AppendLine($"Key:       {(row.HasKey ? row.KeySummary : "(none assigned)")}");
        sb.AppendLine();

        // Without a template there is nothing to resolve, so the dialog shows only the header and
        // a prompt.
        if (row.SelectedTemplate == null)
        {
            sb.AppendLine("No TR tag template assigned to this location - select one in the Template column.");
            new EcuTagReviewDialog("TR Tag - " + row.Location, sb.ToString())
            {
                Owner = System.Windows.Application.Current.Windows.OfType<Window>().FirstOrDefault()
            }.ShowDialog();
            return;
        }

        var reviewed = new List<Segment>();
        if (segments.Count == 0)
            await AppendTrTagSectionAsync(sb, row, null);
        foreach (var segment in segments)
        {
            await AppendTrTagSectionAsync(sb, row, segment);
            reviewed.Add(segment);
        }

        // Each segment counts TrTagEncoder.TagLength plus its key material bytes.
        if (reviewed.Count > 0)
            sb.AppendLine($"Total fill content: {reviewed.Sum(s => TrTagEncoder.TagLength + FillKeyToEcuViewModel.ExtractKeyMaterialBytesPublic(s.EncryptedKey).Length)} bytes.");

        new EcuTagReviewDialog("TR Tag - " + row.Location, sb.ToString())
        {
            Owner = System.Windows.Application.Current.Windows.OfType<Window>().FirstOrDefault()
        }.ShowDialog();
    }

    private async Task AppendTrTagSectionAsync(StringBuilder sb, EcuLocationRowViewModel row, Segment? segment)
    {
        var templateId = row.SelectedTemplate!.TemplateId;
        var shortTitle = segment?.Edition?.ShortTitle;
        var edition = segment?.Edition;
        // A negative location number is clamped to 0 before the cast to uint, so -3 becomes 0
        // while 5 stays 5; a direct cast of -3 would wrap to a huge value.
        var locationNumber = (uint)Math.Max(0, row.LocationNumber);

        sb.AppendLine($"--- {segment?.Edition?.ShortTitle?.NationalShortTitle ?? "(template defaults)"} {segment?.Edition?.EditionName ?? ""} seg {segment?.Number.ToString() ?? "-"} ---");
        var (c, e, err) = await _generationService.ResolveTRTemplateFieldsAsync(templateId, shortTitle, edition, segment, null, locationNumber);
        // A resolution error ends this section only. Later segments still get their own sections.
        if (!string.IsNullOrEmpty(err)) { sb.AppendLine($"ERROR resolving the template: {err}"); return; }
        sb.AppendLine("Mini Tag:");
        foreach (var f in c) sb.AppendLine($"  {f.FieldName}: {f.DisplayValue}");
        sb.AppendLine("Extension Tag:");
        foreach (var f in e) sb.AppendLine($"  {f.FieldName}: {f.DisplayValue}");

        // Generation is a separate call after resolution. A null tag prints the generator's error
        // instead of hex.
        var (tag, tagError) = await _generationService.GenerateTRTagAsync(templateId, shortTitle, edition, segment, null, locationNumber);
        if (tag == null)
        {
            sb.AppendLine($"ERROR generating the tag: {tagError}");
            return;
        }
        sb.AppendLine($"Generated TR tag ({tag.Length} bytes):");
        sb.AppendLine(EcuTagReviewDialog.FormatHex(tag));
        if (segment != null)
        {
            var keyBytes = FillKeyToEcuViewModel.ExtractKeyMaterialBytesPublic(segment.EncryptedKey);
            sb.AppendLine($"Key material: {keyBytes.Length} bytes; fill content {tag.Length + keyBytes.Length} bytes.");
        }
        sb.AppendLine();
    }

    private async Task AppendTagSectionAsync(
        StringBuilder sb, EcuLocationRowViewModel row, Segment? segment, string wii)
    {
        var templateId = row.SelectedTemplate!.TemplateId;
        var shortTitle = segment?.Edition?.ShortTitle;
        var edition = segment?.Edition;
        // An empty WII is passed as null rather than as an empty string, the same way
        // BuildLocationFillBytesAsync passes it.
        var wiiArg = wii.Length > 0 ? wii : null;

        var (controlFields, extensionFields, error) = await _generationService.ResolveTemplateFieldsAsync(templateId, shortTitle, edition, segment, wiiArg);
        // A field-resolution error ends this segment's section before the header is written; the
        // caller moves on to the next segment.
        if (!string.IsNullOrEmpty(error)) { sb.AppendLine($"Error resolving the template fields: {error}"); return; }

        if (segment != null)
            sb.AppendLine($"--- Segment {segment.Number} (edition '{segment.Edition?.EditionName}', short title '{shortTitle?.NationalShortTitle}') ---");
        else
            sb.AppendLine("--- Template defaults (no key assigned) ---");

        sb.AppendLine("Control Tag:");
        foreach (var f in controlFields)
            sb.AppendLine(EcuTagReviewDialog.FormatField(f));
        sb.AppendLine("Extension Tag:");
        foreach (var f in extensionFields)
            sb.AppendLine(EcuTagReviewDialog.FormatField(f));

        var (tag, tagError) = await _generationService.GenerateMIDSJTRSTagAsync(
            templateId, shortTitle, edition, segment, wiiArg);
        if (tag != null)
        {
            sb.AppendLine($"Generated tag ({tag.Length} bytes):");
            sb.AppendLine(EcuTagReviewDialog.FormatHex(tag));
            if (segment != null)
            {
                var keyBytes = FillKeyToEcuViewModel.ExtractKeyMaterialBytesPublic(segment.EncryptedKey);
                sb.AppendLine($"Key material: {keyBytes.Length} bytes; fill content {tag.Length + keyBytes.Length} bytes.");
            }
        }
        else
            sb.AppendLine($"Tag generation error: {tagError}");
        sb.AppendLine();
    }

    private void HandleClearAssignment(EcuLocationRowViewModel row)
    {
        try
        {
            // Clearing the key also resets the row's decrypt-location override display. The
            // remaining black locations are then recomputed without pop-ups.
            _ecuService.ClearAssignment(row.AssignmentId);
            row.SetKeySilently(null);
            row.SetDecryptLocState(null, string.Empty);
            StatusMessage = "[" + row.Location + "] key assignment cleared.";
            AddOutput("[" + row.Location + "] key assignment cleared.");
            RefreshIffDecryptLocs(reportWarnings: false);
        }
        catch (Exception ex)
        {
            StatusMessage = "Error clearing assignment: " + ex.Message;
        }
    }

    private void HandleSetWiiOverride(EcuLocationRowViewModel row, string wii)
    {
        try
        {
            // An empty string clears the override so the row inherits again. A service error
            // string or an exception restores the previous display through RevertWii; only a
            // successful save calls ConfirmWii.
            var error = _ecuService.SetLocationWiiOverride(row.AssignmentId, wii);
            if (!string.IsNullOrEmpty(error))
            {
                // Revert the override display to the effective state.
                row.RevertWii();
                StatusMessage = "[" + row.Location + "] " + error;
                AddOutput("[" + row.Location + "] WII rejected: " + error);
            }
            else
            {
                row.ConfirmWii(wii);
                StatusMessage = wii.Length > 0
                    ? $"[{row.Location}] WII override '{wii}' set."
                    : "[" + row.Location + "] WII override cleared (inherits the instance WII).";
            }
        }
        catch (Exception ex)
        {
            row.RevertWii();
            StatusMessage = "Error setting the WII: " + ex.Message;
        }
    }

    /// <summary>
    /// Given to each row at construction for its own validation messages. The message goes to the
    /// status bar and the output pane with the location prefix.
    /// </summary>
    private void ReportRowError(EcuLocationRowViewModel row, string message)
    {
        StatusMessage = "[" + row.Location + "] " + message;
        AddOutput("[" + row.Location + "] " + message);
    }

    private void HandleSetDecryptLocOverride(EcuLocationRowViewModel row, string value)
    {
        try
        {
            // Rows outside the IFF black locations are refused before anything is saved, and their
            // display is reverted.
            if (!row.CanHaveDecryptLoc) { row.RevertDecryptLoc(); const string m = "Only the IFF black-TEK locations (M4BT/M5BT) carry a decrypt location."; StatusMessage = "[" + row.Location + "] " + m; AddOutput("[" + row.Location + "] decrypt location rejected: " + m); return; }
            // Trimmed text that parses as an integer becomes the override; anything else,
            // including empty or null text, becomes null, which is reported as cleared
            // (auto-resolve). For example, ' 7 ' gives 7 and 'x' gives null. Any further range
            // check is left to the service's error string.
            int? parsed = int.TryParse(value?.Trim(), out var n) ? n : null;
            var error = _ecuService.SetLocationDecryptLocation(row.AssignmentId, parsed);
            if (!string.IsNullOrEmpty(error))
            {
                row.RevertDecryptLoc();
                StatusMessage = "[" + row.Location + "] " + error;
                AddOutput("[" + row.Location + "] decrypt location rejected: " + error);
            }
            else
            {
                row.ConfirmDecryptLoc(parsed);
                StatusMessage = parsed.HasValue
                    ? $"[{row.Location}] decrypt location override {parsed} set."
                    : "[" + row.Location + "] decrypt location override cleared (auto-resolve).";
            }
        }
        catch (Exception ex)
        {
            row.RevertDecryptLoc();
            StatusMessage = "Error setting the decrypt location: " + ex.Message;
        }
    }

    /// <summary>
    /// Resolves each IFF black-TEK location's effective decrypt location from the KEKs
    /// assigned to the instance, surfacing resolution problems as warnings (output pane + dialog).
    /// </summary>
    private void RefreshIffDecryptLocs(bool reportWarnings)
    {
        var instance = SelectedInstance;
        // Does nothing when no instance is selected or the equipment is not IFF. A failure reading
        // the KEK slots leaves every row unchanged.
        if (instance == null || !EcuCatalog.IsIffEquipment(instance.EquipmentType)) return;

        List<IffKekSlot> kekSlots;
        try
        {
            kekSlots = _ecuService.GetIffKekSlots(instance.EcuInstanceId);
        }
        catch (Exception ex)
        {
            StatusMessage = "Error resolving the IFF decrypt locations: " + ex.Message;
            return;
        }

        var warnings = new List<string>();
        // ToList takes a snapshot of the rows. A black location with no segments shows an empty
        // value. Each segment is resolved without the row override, so the column shows the
        // automatic value.
        foreach (var row in Locations.Where(l => l.CanHaveDecryptLoc).ToList())
        {
            var segments = _ecuService.GetAssignedSegments(row.AssignmentId);
            if (segments.Count == 0) { row.SetComputedDecryptLoc(string.Empty); continue; }

            var computed = new List<int>();
            foreach (var segment in segments)
            {
                var segmentDate = FDUExportService.ParseSegmentDate(segment.SegmentEffectiveDate)
                    ?? FDUExportService.ParseSegmentDate(segment.Edition?.EffectiveDate);
                var result = IffDecryptLocationResolver.Resolve(segmentDate, kekSlots, null);
                computed.Add(result.Location);
                if (result.Warning != null)
                    warnings.Add($"[{row.Location}] {segment.Edition?.ShortTitle?.NationalShortTitle} {segment.Edition?.EditionName} seg {segment.Number}: {result.Warning}");
            }
            // A single distinct result is shown as a number and differing results show 'mixed'.
            // For example, segments resolving to 5 and 5 show '5', while 5 and 6 show 'mixed'.
            row.SetComputedDecryptLoc(computed.Distinct().Count() == 1
                ? computed[0].ToString()
                : "mixed");
        }

        // Only when the caller asks for warnings are they written to the output pane, the first
        // placed in the status bar, and all of them shown in one warning box.
        if (reportWarnings && warnings.Count > 0)
        {
            foreach (var warning in warnings) AddOutput(warning);
            StatusMessage = warnings[0];
            MessageBox.Show(string.Join(Environment.NewLine, warnings),
                "KEK / black TEK effective-date mismatch", MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }

    private async Task HandleFillToEcuAsync(EcuLocationRowViewModel row)
    {
        // Fill to ECU and Send to SKL share one path. The flag picks the database (8727) content
        // or the fill bytes for the row's tag type.
        await RunLocationTransferAsync(row, isDatabaseTransfer: false);
    }

    private async Task HandleSendToSklAsync(EcuLocationRowViewModel row)
    {
        await RunLocationTransferAsync(row, isDatabaseTransfer: true);
    }

    private async Task RunLocationTransferAsync(EcuLocationRowViewModel row, bool isDatabaseTransfer)
    {
        // Rows without a key, or with no instance selected, do nothing.
        if (SelectedInstance == null || !row.HasKey) return;

        var action = isDatabaseTransfer ? "Issue" : "Fill to ECU";
        // A location whose template requires a WII needs one before it can be sent.
        if (row.SelectedTemplate != null && await LocationNeedsWiiAsync(
                SelectedInstance.EquipmentType, row.Location, SelectedInstance.WiiValue,
                row.RowWii, row.SelectedTemplate.TemplateId))
        {
            var missing = $"[{row.Location}] {action} blocked - no WII (network name) is defined for this location. "
                        + "Set the instance's WII (Network Name) field or a WII override for this location first.";
            StatusMessage = missing;
            AddOutput(missing);
            return;
        }

        // When no lock service is registered, the transfer goes ahead without locking. When one
        // is, finally releases the lock on every path after it is acquired, early returns
        // included.
        var lockService = ((App)System.Windows.Application.Current).GetService<IHardwareLockService>();
        if (lockService != null && !lockService.TryAcquireLock("ECU Manager"))
        {
            StatusMessage = "Another page is using the hardware (" + lockService.GetCurrentLockOwner() + ").";
            return;
        }

        string? tempFile = null;
        try
        {
            var (tagBytes, error) = await BuildLocationFillBytesAsync(row, isDatabaseTransfer);
            if (tagBytes == null)
            {
                StatusMessage = "[" + row.Location + "] " + error;
                AddOutput($"[{row.Location}] {action} failed: {error}");
                return;
            }

            // The file is named ECU_<location>_<yyyyMMdd_HHmmss>.8727.bin in the user's temp
            // folder.
            tempFile = Path.Combine(Path.GetTempPath(),
                $"ECU_{row.Location}_{DateTime.Now:yyyyMMdd_HHmmss}.8727.bin");
            await File.WriteAllBytesAsync(tempFile, tagBytes);

            AddOutput($"[{row.Location}] {action}: sending {tagBytes.Length} bytes via load.exe...");
            var progress = new Progress<string>(line => AddOutput(line));

            // Single-location transfers use RS-232 at 9600 baud with no FDU prefix and no line
            // termination. Only the activity text differs between fill and issue.
            var parameters = new LoadExeParameters
            {
                FilePath = tempFile,
                UseRS232 = true,
                BaudRate = 9600,
                PrependFdu = false,
                LineTerminationEnabled = false,
                DebugPrint = true,
                ActivityDescription = isDatabaseTransfer ? "Send to SKL" : "Fill to ECU"
            };
            var result = await _loadExeService.ExecuteAsync(parameters, progress);

            if (result.Success)
            {
                StatusMessage = $"[{row.Location}] {action} completed.";
                AddOutput($"[{row.Location}] {action} completed successfully.");
            }
            else
            {
                StatusMessage = $"[{row.Location}] {action} failed (exit {result.ExitCode}).";
                AddOutput($"[{row.Location}] {action} failed: {result.Error}");
            }
        }
        catch (Exception ex)
        {
            StatusMessage = $"[{row.Location}] {action} error: {ex.Message}";
            AddOutput($"[{row.Location}] {action} error: {ex.Message}");
        }
        finally
        {
            // The temp file holds key material and is zeroized. If zeroizing throws, plain
            // deletion is tried, and a failed delete is ignored.
            if (tempFile != null && File.Exists(tempFile))
            {
                try { new Zeroize().ZeroizeFile(tempFile); } catch { try { File.Delete(tempFile); } catch { } }
            }
            lockService?.ReleaseLock("ECU Manager");
        }
    }

    /// <summary>The connected equipment template's own WII display value (field 'Waveform Instance ID').</summary>
    private string TemplateWiiDisplay(MIDSJTRSTagTemplate? template)
    {
        // Reads the 'Waveform Instance ID' control field. No template or no such field gives
        // empty. A hardcoded field shows its value, or sixteen '0' characters when that value is
        // empty. A non-hardcoded value containing '<<' counts as a placeholder and shows as empty.
        if (template == null) return string.Empty;
        var field = _templateService
            .GetControlTagFieldsFromJson(template.ControlTagFieldsJson)
            .FirstOrDefault(f => f.FieldName == "Waveform Instance ID");
        if (field == null) return string.Empty;
        if (field.IsHardcoded) return field.Value.Length > 0 ? field.Value : "0000000000000000";
        return field.Value.Contains("<<", StringComparison.Ordinal) ? string.Empty : field.Value;
    }

    /// <summary>
    /// True when a MIDS JTRS location has no effective WII but its template requires one.
    /// </summary>
    private async Task<bool> LocationNeedsWiiAsync(string equipmentType, string location, string instanceWii, string overrideWii, int templateId)
    {
        // Returns false early in this order: the location is not MIDS JTRS, an effective WII is
        // already present, or the template id is unknown. Only after these checks do the
        // template's control fields decide.
        if (EcuCatalog.TagTypeOf(equipmentType, location) != "MIDS JTRS") return false;
        if (EcuManagerService.GetEffectiveWii(equipmentType, location, instanceWii, overrideWii).Length > 0) return false;
        var template = await _templateService.GetTemplateByIdAsync(templateId);
        if (template == null) return false;
        return EcuManagerService.WiiIsRequiredForTemplate(
            _templateService.GetControlTagFieldsFromJson(template.ControlTagFieldsJson));
    }

    /// <summary>
    /// Builds the byte sequence sent to the ECU / database for one location: the FDU 8727
    /// content for a database transfer, or IFF fill bytes, TR tag + key material, or
    /// MIDS JTRS tag + key material.
    /// </summary>
    private async Task<(byte[]? Bytes, string Error)> BuildLocationFillBytesAsync(
        EcuLocationRowViewModel row, bool isDatabaseTransfer)
    {
        var assignmentId = row.AssignmentId;
        var segments = await Task.Run(() => _ecuService.GetAssignedSegments(assignmentId));
        // An assignment whose selection resolves to no segments fails the send with this message.
        if (segments.Count == 0)
            return (null, "Assigned key no longer exists in the database.");

        if (isDatabaseTransfer)
        {
            // A database transfer ignores the tag type: all segments go into one 8727 content
            // block.
            return (_fduExportService.Generate8727Content(segments, true), string.Empty);
        }

        if (row.TagType == "IFF")
        {
            // IFF fills resolve black-TEK decrypt locations against the instance's current KEK
            // slots. Resolver warnings go to the output pane but do not stop the fill.
            var kekSlots = await Task.Run(() => _ecuService.GetIffKekSlots(SelectedInstance!.EcuInstanceId));
            var bytes = BuildIffFillBytes(SelectedInstance!.EquipmentType, row.Location, segments, row.DecryptLocOverride, kekSlots);
            foreach (var warning in bytes.Warnings) AddOutput(warning);
            return bytes.Bytes != null ? (bytes.Bytes, string.Empty) : (null, bytes.Error);
        }

        if (row.TagType == "TR")
        {
            if (row.SelectedTemplate == null)
                return (null, "No TR tag template assigned to this location.");
            // The TR path passes only the row's own WII, null when empty, together with the
            // clamped location number.
            var trWii = row.RowWii;
            var trContent = new List<byte>();
            foreach (var segment in segments)
            {
                var (tag, tagError) = await _generationService.GenerateTRTagAsync(
                    row.SelectedTemplate.TemplateId, segment.Edition?.ShortTitle, segment.Edition, segment,
                    trWii.Length > 0 ? trWii : null, (uint)Math.Max(0, row.LocationNumber));
                // The first segment whose tag fails aborts the whole location, and no partial
                // bytes are returned.
                if (tag == null) return (null, tagError);
                trContent.AddRange(tag);
                trContent.AddRange(FillKeyToEcuViewModel.ExtractKeyMaterialBytesPublic(segment.EncryptedKey));
            }
            return (trContent.ToArray(), string.Empty);
        }

        if (row.SelectedTemplate == null)
            return (null, "No template assigned to this location.");
        // MIDS JTRS content is each segment's tag followed directly by its key material, one
        // segment after another.
        var wii = EcuManagerService.GetEffectiveWii(
            SelectedInstance?.EquipmentType ?? string.Empty, row.Location,
            SelectedInstance?.WiiValue, row.RowWii);
        var fillBytes = new List<byte>();
        foreach (var segment in segments)
        {
            var (tag, tagError) = await _generationService.GenerateMIDSJTRSTagAsync(
                row.SelectedTemplate.TemplateId, segment.Edition?.ShortTitle, segment.Edition, segment,
                wii.Length > 0 ? wii : null);
            if (tag == null) return (null, tagError);
            fillBytes.AddRange(tag);
            fillBytes.AddRange(FillKeyToEcuViewModel.ExtractKeyMaterialBytesPublic(segment.EncryptedKey));
        }
        return (fillBytes.ToArray(), string.Empty);
    }

    /// <summary>
    /// IFF fill content for the assigned segments at the given IFF location: the key type is
    /// checked against the location type, black-TEK locations resolve the decrypt location
    /// from the instance's KEKs, and the DS-100(1) tag(s) + key material are built
    /// (FDUExportService.BuildIffFillBytes).
    /// </summary>
    private (byte[]? Bytes, string Error, List<string> Warnings) BuildIffFillBytes(
        string equipmentType, string location, List<Segment> segments, int? decryptLocOverride,
        List<IffKekSlot> kekSlots)
    {
        var warnings = new List<string>();
        // A location type of 0 marks a location that carries no IFF fill.
        var keyLocationType = EcuCatalog.IffKeyLocationType(location);
        if (keyLocationType == 0)
            return (null, "'" + location + "' is not an IFF fill location.", warnings);

        var bytes = new List<byte>();
        foreach (var segment in segments)
        {
            var shortTitle = segment.Edition?.ShortTitle?.NationalShortTitle ?? segment.EncryptorShortTitle ?? "?";
            var editionName = segment.Edition?.EditionName ?? segment.EncryptorEdition ?? "?";
            var label = $"{shortTitle} {editionName} seg {segment.Number}";

            // A key of another type assigned to a location (stale database, manual edit)
            // must never reach an ECU.
            if ((keyLocationType is >= 1 and <= 4) && segment.KeyType != 6)
                return (null, label + ": only TEK keys can be assigned to the " + location + " location.", warnings);
            // Location types 5 to 7 take only key type 2 (KEK) and type 8 takes only key type 22
            // (AEK), as the messages state. Any mismatch rejects the whole location.
            if ((keyLocationType is >= 5 and <= 7) && segment.KeyType != 2)
                return (null, label + ": only KEK keys can be assigned to the " + location + " location.", warnings);
            if (keyLocationType == 8 && segment.KeyType != 22)
                return (null, label + ": only AEK keys can be assigned to the " + location + " location.", warnings);

            // Encryption types 3 and 4 count as black (encrypted) keys. Black keys may only go to
            // location types 3 and 4, and those two types accept only black keys; every other
            // pairing is refused.
            var editionEncrypted = segment.EncryptionType is 3 or 4;
            int decryptLoc = 0;
            if (keyLocationType is 3 or 4)
            {
                if (!editionEncrypted)
                    return (null, label + ": the " + location + " location takes encrypted (black) TEKs - "
                        + "this segment is not encrypted with an ECU-held KEK.", warnings);
                var segmentDate = FDUExportService.ParseSegmentDate(segment.SegmentEffectiveDate)
                    ?? FDUExportService.ParseSegmentDate(segment.Edition?.EffectiveDate);
                // The override, when set, is passed to the resolver with the KEK slots and the
                // segment date.
                var result = IffDecryptLocationResolver.Resolve(segmentDate, kekSlots, decryptLocOverride);
                if (result.Warning != null)
                    warnings.Add($"[{location}] {label}: {result.Warning}");

                // The resolved location must lie in the equipment's inclusive range; for a range
                // of 1-4, both 0 and 5 are refused. The range lookup is asserted non-null with the
                // ! operator.
                var (minL, maxL) = EcuCatalog.IffDecryptLocationRange(equipmentType)!.Value;
                if (result.Location < minL || result.Location > maxL)
                    return (null, $"{label}: decrypt location {result.Location} is out of range for "
                        + equipmentType + $" (valid: {minL}-{maxL}).", warnings);
                decryptLoc = result.Location;
            }
            else if (editionEncrypted)
                return (null, label + ": encrypted (black) keys cannot be assigned to the " + location + " location "
                    + "(the black-TEK locations are M4BT/M5BT).", warnings);

            // KIV-79 location JA gets only the DS-100 tag for each segment. All other IFF
            // locations get FDUExportService.BuildIffFillBytes output, with decrypt location 0
            // outside the black-TEK types.
            if (equipmentType.Equals("KIV-79", StringComparison.OrdinalIgnoreCase)
                && location.Equals("JA", StringComparison.OrdinalIgnoreCase))
            {
                bytes.AddRange(_fduExportService.CreateDS100Tag(segment));
            }
            else
            {
                bytes.AddRange(_fduExportService.BuildIffFillBytes(segment, keyLocationType, (byte)decryptLoc));
            }
        }

        return (bytes.ToArray(), string.Empty, warnings);
    }

    private async Task ReloadSavedConfigurationsAsync()
    {
        try
        {
            // With no instance selected, a null equipment type is passed to the service.
            var equipmentType = SelectedInstance?.EquipmentType;
            var configurations = await Task.Run(() => _ecuService.GetConfigurations(equipmentType));
            SavedConfigurations.Clear();
            foreach (var c in configurations) SavedConfigurations.Add(c);
        }
        catch (Exception ex)
        {
            StatusMessage = "Error loading configurations: " + ex.Message;
        }
    }

    [RelayCommand]
    private async Task ApplyConfigurationAsync(EcuConfiguration? configuration)
    {
        if (configuration == null || SelectedInstance == null) return;
        try
        {
            var instanceId = SelectedInstance.EcuInstanceId;
            // After the service applies the configuration, the grid is reloaded so the rows show
            // the new assignments.
            await Task.Run(() => _ecuService.ApplyConfiguration(instanceId, configuration.ConfigurationId));
            StatusMessage = $"Configuration '{configuration.Name}' applied to '{SelectedInstance.Name}'.";
            AddOutput($"Configuration '{configuration.Name}' applied to '{SelectedInstance.Name}'.");
            await LoadLocationsAsync();
        }
        catch (Exception ex)
        {
            StatusMessage = "Error applying configuration: " + ex.Message;
        }
    }

    [RelayCommand]
    private async Task DeleteConfigurationAsync()
    {
        if (SelectedConfiguration == null) return;
        // The name and id are read before SelectedConfiguration is cleared.
        var name = SelectedConfiguration.Name;
        try
        {
            var configurationId = SelectedConfiguration.ConfigurationId;
            await Task.Run(() => _ecuService.DeleteConfiguration(configurationId));
            AddOutput($"Configuration '{name}' deleted.");
            SelectedConfiguration = null;
            await ReloadSavedConfigurationsAsync();
            StatusMessage = $"Configuration '{name}' deleted.";
        }
        catch (Exception ex)
        {
            StatusMessage = "Error deleting configuration: " + ex.Message;
        }
    }

    /// <summary>
    /// Toolbar action: stores the current assignments as a new named configuration.
    /// </summary>
    [RelayCommand]
    private async Task SaveConfigurationAsAsync()
    {
        if (SelectedInstance == null) { StatusMessage = "Select an ECU instance first."; return; }
        // Trims the toolbar box and reuses SaveNamedConfigurationAsync, which repeats the instance
        // check for callers that invoke it directly.
        await SaveNamedConfigurationAsync(NewConfigurationName.Trim());
    }

    /// <summary>Saves the current assignments as a named configuration.</summary>
    public async Task SaveNamedConfigurationAsync(string name)
    {
        if (SelectedInstance == null) { StatusMessage = "Select an ECU instance first."; return; }
        if (name.Length == 0) { StatusMessage = "Enter a name for the new configuration."; return; }

        try
        {
            var instanceId = SelectedInstance.EcuInstanceId;
            var configuration = await Task.Run(() => _ecuService.SaveConfigurationAs(instanceId, name));
            // The input box is cleared only after a successful save.
            NewConfigurationName = string.Empty;
            StatusMessage = $"Configuration '{name}' saved.";
            AddOutput($"Configuration '{name}' saved for {configuration.EquipmentType}.");
            await ReloadSavedConfigurationsAsync();
            // The new configuration is found again by id in the reloaded list.
            _isLoadingConfigurations = true;
            SelectedConfiguration = SavedConfigurations.FirstOrDefault(c => c.ConfigurationId == configuration.ConfigurationId);
            _isLoadingConfigurations = false;
        }
        catch (Exception ex)
        {
            StatusMessage = "Error saving configuration: " + ex.Message;
        }
    }

    [RelayCommand]
    private async Task ResetToDefaultAsync()
    {
        if (SelectedInstance == null) return;
        try
        {
            var instanceId = SelectedInstance.EcuInstanceId;
            // After the service reset, the grid is reloaded from the service.
            await Task.Run(() => { _ecuService.ResetToDefault(instanceId); });
            StatusMessage = $"'{SelectedInstance.Name}' reset to the default {SelectedInstance.EquipmentType} configuration.";
            AddOutput($"'{SelectedInstance.Name}' reset to the default {SelectedInstance.EquipmentType} configuration (templates reset; assigned keys kept).");
            await LoadLocationsAsync();
        }
        catch (Exception ex)
        {
            StatusMessage = "Error resetting to default: " + ex.Message;
        }
    }

    [RelayCommand]
    private async Task FillEntireEcuAsync()
    {
        await RunEntireInstanceTransferAsync(isIssue: false);
    }

    [RelayCommand]
    private async Task IssueEntireEcuAsync()
    {
        await RunEntireInstanceTransferAsync(isIssue: true);
    }

    [RelayCommand(CanExecute = nameof(CanFillToLnks))]
    private async Task FillToLnksAsync()
    {
        await RunEntireInstanceTransferAsync(isIssue: false, toLnks: true);
    }

    /// <summary>Fill to LNKS is available for CM- equipment that carries neither IFF nor TR tags.</summary>
    private bool CanFillToLnks()
    {
        // True only for equipment types that start with 'CM-' (any case) and are neither IFF nor
        // TR-tag equipment. No instance or an empty type gives false.
        string? equipmentType = SelectedInstance?.EquipmentType;
        if (string.IsNullOrEmpty(equipmentType) || !equipmentType.StartsWith("CM-", StringComparison.OrdinalIgnoreCase))
            return false;
        return !EcuCatalog.IsIffEquipment(equipmentType) && !EcuCatalog.TrTagEquipment.Contains(equipmentType);
    }

    /// <summary>Entire-ECU transfer: every assigned location with a key is generated in location order
    /// and sent as ONE file via load.exe.</summary>
    private async Task RunEntireInstanceTransferAsync(bool isIssue, bool toLnks = false)
    {
        if (SelectedInstance == null) { StatusMessage = "Select an ECU instance first."; return; }
        // Here the lock is taken before the WII check, and finally releases it on every return
        // below.
        var lockService = ((App)System.Windows.Application.Current).GetService<IHardwareLockService>();
        if (lockService != null && !lockService.TryAcquireLock("ECU Manager"))
        {
            StatusMessage = "Another page is using the hardware (" + lockService.GetCurrentLockOwner() + ").";
            return;
        }

        string? tempFile = null;
        // The id and name are captured for the service calls, the file name and the messages.
        var instanceId = SelectedInstance.EcuInstanceId;
        var instanceName = SelectedInstance.Name;
        try
        {
            var action = toLnks ? "Fill to LNKS" : isIssue ? "Issue" : "Fill to ECU";
            var assignments = await Task.Run(() => _ecuService.GetAssignments(instanceId));
            var keyStates = await Task.Run(() => _ecuService.GetKeyStates(instanceId));

            // WII required (KEK/IFF tags carry no WII and are exempt).
            var missingWii = new List<string>();
            // Pre-check: every assignment with a key and a template is tested, and all locations
            // lacking a required WII are listed together before any bytes are built.
            foreach (var assignment in assignments)
            {
                var keyState = keyStates.FirstOrDefault(s => s.Assignment.AssignmentId == assignment.AssignmentId);
                if (keyState == null || keyState.Selection.IsEmpty || assignment.TemplateId == null) continue;
                if (await LocationNeedsWiiAsync(SelectedInstance.EquipmentType, assignment.Location,
                        SelectedInstance.WiiValue, assignment.WiiOverride, assignment.TemplateId.Value))
                    missingWii.Add(assignment.Location);
            }
            if (missingWii.Count > 0)
            {
                var missing = action + " blocked - no WII (network name) is defined for: "
                              + string.Join(", ", missingWii)
                              + ". Set the instance's WII (Network Name) field or per-location WII overrides first.";
                StatusMessage = missing;
                AddOutput(missing);
                return;
            }

            var bytes = new List<byte>();
            var allSegments = new List<Segment>();
            int filled = 0, skipped = 0;
            // KEK slots are loaded only for IFF equipment; other equipment gets an empty list.
            var kekSlots = EcuCatalog.IsIffEquipment(SelectedInstance.EquipmentType)
                ? await Task.Run(() => _ecuService.GetIffKekSlots(instanceId)) : new List<IffKekSlot>();
            foreach (var assignment in assignments)
            {
                var state = keyStates.FirstOrDefault(s => s.Assignment.AssignmentId == assignment.AssignmentId);
                // Assignments without a key selection are passed over silently. Those whose
                // selection no longer resolves are counted as skipped with a warning.
                if (state == null || state.Selection.IsEmpty) continue;

                var tagType = EcuCatalog.TagTypeOf(SelectedInstance.EquipmentType, assignment.Location);
                var segments = await Task.Run(() => _ecuService.GetAssignedSegments(assignment.AssignmentId));

                if (segments.Count == 0)
                {
                    AddOutput($"[{assignment.Location}] WARNING: the assigned key no longer resolves - skipped.");
                    skipped++;
                    continue;
                }

                // Issue mode only gathers segments. Tag types play no part, and one 8727 block is
                // built after the loop.
                if (isIssue)
                {
                    allSegments.AddRange(segments);
                    AddOutput($"[{assignment.Location}] {segments.Count} segment(s) of '{state.Selection.Summary}' queued.");
                    filled++;
                    continue;
                }
                // LNKS mode writes, for each segment, a JMPS tag, the DS-100 tag unless it is
                // suppressed for this equipment and location, the MIDS JTRS tag, then the key
                // material. Other tag types in LNKS mode fall through to the ordinary branches
                // below.
                if (toLnks && tagType == "MIDS JTRS" && assignment.TemplateId != null)
                {
                    var ekId = JmpsTagEncoder.EquipmentTypeIdOf(SelectedInstance.EquipmentType);
                    // An equipment type with no known id falls back to 198, with a warning in the
                    // output.
                    if (ekId == null)
                    {
                        ekId = 198;
                        AddOutput($"[{assignment.Location}] WARNING: no equipment type ID is known for " +
                                  $"'{SelectedInstance.EquipmentType}' - using 198 (CM-SDB2); verify against the EKMS database.");
                    }
                    var effectiveWii = EcuManagerService.GetEffectiveWii(
                        SelectedInstance.EquipmentType, assignment.Location, SelectedInstance.WiiValue, assignment.WiiOverride);
                    foreach (var segment in segments)
                    {
                        var keyStart = FDUExportService.ParseSegmentDate(segment.SegmentEffectiveDate)
                                       ?? FDUExportService.ParseSegmentDate(segment.Edition?.EffectiveDate);
                        var keyExpiry = FDUExportService.ParseSegmentDate(segment.SegmentExpirationDate);
                        bytes.AddRange(JmpsTagEncoder.BuildJmpsTag(ekId.Value, assignment.Location, keyStart, keyExpiry));
                        if (JmpsTagEncoder.SuppressesDs100Tag(SelectedInstance.EquipmentType, assignment.Location))
                            AddOutput($"[{assignment.Location}] DS-100 tag suppressed ('{assignment.Location}' of a CM-LRASM/CM-SPEAR3 ECU).");
                        else
                            bytes.AddRange(_fduExportService.CreateDS100Tag(segment));
                        // When ForcesSecretClassification holds, 10 is passed as the last
                        // generator argument; otherwise null is passed.
                        var (tagBytes, tagError) = await _generationService.GenerateMIDSJTRSTagAsync(
                            assignment.TemplateId.Value, segment.Edition?.ShortTitle, segment.Edition, segment,
                            effectiveWii.Length > 0 ? effectiveWii : null,
                            JmpsTagEncoder.ForcesSecretClassification(SelectedInstance.EquipmentType, assignment.Location)
                                ? 10 : (int?)null);
                        // Any tag generation failure returns at once. Nothing is written or sent,
                        // and finally still releases the lock.
                        if (tagBytes == null) { AddOutput($"[{assignment.Location}] ERROR generating the MIDS JTRS tag: {tagError}"); return; }
                        bytes.AddRange(tagBytes);
                        bytes.AddRange(FillKeyToEcuViewModel.ExtractKeyMaterialBytesPublic(segment.EncryptedKey));
                    }
                    AddOutput($"[{assignment.Location}] {segments.Count} segment(s) of '{state.Selection.Summary}' queued (LNKS/JMPS fill).");
                    filled++;
                    continue;
                }
                // In a normal fill, MIDS JTRS locations need a template and add tag plus key
                // material for each segment.
                if (tagType == "MIDS JTRS" && assignment.TemplateId != null)
                {
                    var effectiveWii = EcuManagerService.GetEffectiveWii(
                        SelectedInstance.EquipmentType, assignment.Location,
                        SelectedInstance.WiiValue, assignment.WiiOverride);
                    foreach (var segment in segments)
                    {
                        var (tagBytes, tagError) = await _generationService.GenerateMIDSJTRSTagAsync(
                            assignment.TemplateId.Value, segment.Edition?.ShortTitle, segment.Edition, segment,
                            effectiveWii.Length > 0 ? effectiveWii : null);
                        if (tagBytes == null)
                        {
                            AddOutput($"[{assignment.Location}] ERROR generating the tag: {tagError}");
                            return;
                        }
                        bytes.AddRange(tagBytes);
                        bytes.AddRange(FillKeyToEcuViewModel.ExtractKeyMaterialBytesPublic(segment.EncryptedKey));
                    }
                    AddOutput($"[{assignment.Location}] {segments.Count} segment(s) of '{state.Selection.Summary}' queued (MIDS JTRS tag).");
                    filled++;
                }
                else if (tagType == "IFF")
                {
                    // The assignment's stored decrypt-location override goes through the same
                    // BuildIffFillBytes checks as the single-location path.
                    var (iffBytes, iffError, iffWarnings) = BuildIffFillBytes(
                        SelectedInstance.EquipmentType, assignment.Location, segments, assignment.DecryptLocation, kekSlots);
                    foreach (var warning in iffWarnings) AddOutput(warning);
                    if (iffBytes == null) { AddOutput($"[{assignment.Location}] ERROR: {iffError}"); return; }
                    bytes.AddRange(iffBytes);
                    AddOutput($"[{assignment.Location}] {segments.Count} segment(s) of '{state.Selection.Summary}' queued (IFF tag).");
                    filled++;
                }
                else if (tagType == "TR")
                {
                    if (assignment.TemplateId != null)
                    {
                        // The TR WII is the location override when non-empty, otherwise the
                        // instance WII. An empty result is passed as null.
                        var trWii = assignment.WiiOverride?.Length > 0 ? assignment.WiiOverride : SelectedInstance.WiiValue ?? string.Empty;
                        foreach (var segment in segments)
                        {
                            var (tag, trError) = await _generationService.GenerateTRTagAsync(
                                assignment.TemplateId.Value, segment.Edition?.ShortTitle, segment.Edition, segment,
                                trWii.Length > 0 ? trWii : null, (uint)Math.Max(0, assignment.LocationNumber));
                            if (tag == null) { AddOutput($"[{assignment.Location}] ERROR generating the TR tag: {trError}"); return; }
                            bytes.AddRange(tag);
                            bytes.AddRange(FillKeyToEcuViewModel.ExtractKeyMaterialBytesPublic(segment.EncryptedKey));
                        }
                        AddOutput($"[{assignment.Location}] {segments.Count} segment(s) of '{state.Selection.Summary}' queued (TR tag).");
                        filled++;
                    }
                    else
                    {
                        // TR locations without a template, and locations of any other tag type,
                        // are counted as skipped but do not block the transfer.
                        AddOutput($"[{assignment.Location}] skipped - {tagType} locations carry no tag template (the key can still be issued).");
                        skipped++;
                    }
                }
                else
                {
                    AddOutput($"[{assignment.Location}] skipped - {tagType} locations carry no tag template (the key can still be issued).");
                    skipped++;
                }
            }

            // Issue mode fails only when no segment was gathered. Fill modes fail when no bytes
            // were queued.
            if (isIssue)
            {
                if (allSegments.Count == 0) { StatusMessage = "No keys are assigned - nothing to issue."; return; }
                bytes.AddRange(_fduExportService.Generate8727Content(allSegments, true));
            }
            else if (bytes.Count == 0)
            {
                StatusMessage = "No fillable (MIDS JTRS-tagged, TR-tagged or IFF-tagged) keys are assigned.";
                AddOutput("Nothing to fill - assign keys to MIDS-tagged, TR-tagged or IFF-tagged locations first.");
                return;
            }

            AddOutput($"{action}: {instanceName} - {filled} location(s) queued, {skipped} skipped; sending {bytes.Count} bytes via load.exe...");
            // The file name uses the instance name, so one file carries every queued location.
            tempFile = Path.Combine(Path.GetTempPath(), $"ECU_{instanceName}_{DateTime.Now:yyyyMMdd_HHmmss}.8727.bin");
            await File.WriteAllBytesAsync(tempFile, bytes.ToArray());

            var progress = new Progress<string>(line => AddOutput(line));
            var parameters = new LoadExeParameters
            {
                FilePath = tempFile,
                UseRS232 = true,
                BaudRate = toLnks ? 2400 : 9600,
                PrependFdu = false,
                LineTerminationEnabled = false,
                DebugPrint = true,
                ActivityDescription = toLnks ? "Fill to LNKS" : "Fill to ECU"
            };
            var result = await _loadExeService.ExecuteAsync(parameters, progress);

            if (result.Success)
            {
                StatusMessage = action + " completed for '" + instanceName + "'.";
                AddOutput(action + " completed successfully.");
            }
            else
            {
                StatusMessage = $"{action} failed (exit {result.ExitCode}).";
                AddOutput(action + " failed: " + result.Error);
            }
        }
        catch (Exception ex)
        {
            StatusMessage = "Error during " + (isIssue ? "issue" : "fill") + ": " + ex.Message;
            AddOutput("Error: " + ex.Message);
        }
        finally
        {
            if (tempFile != null && File.Exists(tempFile))
            {
                try { new Zeroize().ZeroizeFile(tempFile); } catch { try { File.Delete(tempFile); } catch { } }
            }
            lockService?.ReleaseLock("ECU Manager");
        }
    }

    [RelayCommand]
    private async Task ExportToXmlAsync()
    {
        if (SelectedInstance == null) return;

        // The file is chosen before any data is read, so cancelling exits without touching the
        // database.
        var dialog = new Microsoft.Win32.SaveFileDialog
        {
            Title = "Export ECU Instance to Tier-3 XML",
            Filter = "Tier-3 XML (*.xml)|*.xml",
            FileName = SelectedInstance.Name + "_ECU.xml"
        };
        if (dialog.ShowDialog() != true) return;

        try
        {
            var instanceId = SelectedInstance.EcuInstanceId;
            var assignments = await Task.Run(() => _ecuService.GetAssignments(instanceId));
            var keyStates = await Task.Run(() => _ecuService.GetKeyStates(instanceId));

            var locations = new List<AssignedLocationInfo>();
            var missingWii = new List<string>();
            foreach (var assignment in assignments)
            {
                var segments = await Task.Run(() => _ecuService.GetAssignedSegments(assignment.AssignmentId));
                // Assignments whose selection resolves to no segments are left out of the export.
                if (segments.Count == 0) continue;

                var selection = keyStates.FirstOrDefault(s => s.Assignment.AssignmentId == assignment.AssignmentId)?.Selection ?? new EcuKeySelection();
                // Locations lacking a required WII are collected here, and the export is blocked
                // after the loop with all of them listed.
                if (!selection.IsEmpty && assignment.TemplateId != null
                    && await LocationNeedsWiiAsync(SelectedInstance.EquipmentType, assignment.Location,
                                                   SelectedInstance.WiiValue, assignment.WiiOverride, assignment.TemplateId.Value))
                    missingWii.Add(assignment.Location);

                // Resolve the tag-generation (control) fields up front so the (synchronous)
                // Xml writer never needs to fetch from the database.
                List<MIDSJTRSTemplateField>? fields = null;
                var isTr = false;
                // A TR template sets IsTr, which selects the TRTag node over the MIDSJTRS node. An
                // unknown template id leaves the fields null, and the segment then gets no tag
                // node.
                if (assignment.TemplateId != null)
                {
                    var template = await _templateService.GetTemplateByIdAsync(assignment.TemplateId.Value);
                    if (template != null)
                    {
                        isTr = template.TemplateKind == "TR";
                        fields = _templateService.GetControlTagFieldsFromJson(template.ControlTagFieldsJson);
                    }
                }
                // Wii holds the effective WII, which BuildMidsJtrsNode prefers over the template's
                // field when it is non-empty.
                locations.Add(new AssignedLocationInfo
                {
                    AssignmentId = assignment.AssignmentId,
                    Location = assignment.Location,
                    LocationNumber = assignment.LocationNumber,
                    InstanceId = instanceId,
                    TemplateId = assignment.TemplateId,
                    IsTr = isTr,
                    Selection = selection,
                    Segments = segments,
                    ControlFields = fields,
                    Wii = EcuManagerService.GetEffectiveWii(SelectedInstance.EquipmentType, assignment.Location,
                        SelectedInstance.WiiValue, assignment.WiiOverride)
                });
            }

            // An empty export is reported before the WII check, so a WII problem is only raised
            // when something would be written.
            if (locations.Count == 0)
            {
                StatusMessage = "No keys are assigned - nothing to export.";
                return;
            }

            if (missingWii.Count > 0)
            {
                var msg = "Export blocked - no WII (network name) is defined for: "
                          + string.Join(", ", missingWii)
                          + ". Set the instance's WII (Network Name) field or per-location WII overrides first.";
                StatusMessage = msg;
                AddOutput(msg);
                return;
            }

            // Runs synchronously and needs no database access, because everything was resolved
            // above.
            ExportTier3Xml(locations, dialog.FileName);

            StatusMessage = "Exported to " + dialog.FileName;
            AddOutput($"Exported {locations.Sum(l => l.Segments.Count)} segment(s) to '{dialog.FileName}'.");
        }
        catch (Exception ex)
        {
            StatusMessage = "Error exporting XML: " + ex.Message;
            AddOutput("XML export error: " + ex.Message);
        }
    }

    /// <summary>
    /// Tier-3 XML export: one Key element holding the ECU's segments grouped by short title
    /// and edition; each segment carries its MIDS JTRS or TR tag node.
    /// </summary>
    public static void ExportTier3Xml(List<AssignedLocationInfo> locations, string filePath)
    {
        // One time stamp feeds both the root timestamp (with its UTC offset) and the Key
        // IssueDate, so the two agree.
        var now = DateTime.Now;
        var doc = new XDocument(
            new XDeclaration("1.0", "utf-8", "yes"),
            new XElement("Tier3Payload",
                new XAttribute("version", "1.00"),
                new XAttribute("timestamp", now.ToString("yyyy-MM-ddTHH:mm:sszzz")),
                new XAttribute("origin", "RKPA ECU Manager"),
                new XAttribute("destination", "SKL"),
                new XElement("Key",
                    new XAttribute("IssueDate", now.ToString("yyyy-MM-dd")),
                    BuildShortTitleGroups(locations))));
        // Save writes the declared UTF-8 document and replaces any existing file at that path.
        doc.Save(filePath);
    }

    /// <summary>
    /// One &lt;ShortTitle&gt; per short title, one &lt;Edition&gt; per edition and one
    /// &lt;Segment&gt; per assigned segment with its tag node.
    /// </summary>
    private static IEnumerable<XElement> BuildShortTitleGroups(List<AssignedLocationInfo> locations)
    {
        // Locations are flattened into (location, segment) pairs so each segment keeps the
        // location whose template builds its tag node. A segment assigned at two locations appears
        // twice.
        var items = locations
            .SelectMany(l => l.Segments.Select(s => (Location: l, Segment: s)))
            .ToList();

        // Groups by national short title, with a missing title grouped under an empty key, ordered
        // case-insensitively. MaterialType comes from the group's first segment, or 3 when absent.
        foreach (var shortTitleGroup in items
                     .GroupBy(x => x.Segment.Edition?.ShortTitle?.NationalShortTitle ?? "")
                     .OrderBy(g => g.Key, StringComparer.OrdinalIgnoreCase))
        {
            var shortTitle = new XElement("ShortTitle",
                new XAttribute("NationalShortTitle", shortTitleGroup.Key),
                new XAttribute("MaterialType", shortTitleGroup.First().Segment.Edition?.ShortTitle?.MaterialType ?? 3));

            // Editions are grouped by name plus ALC, classification, NATO ownership, key use and
            // register, so two editions with the same name but different attributes become
            // separate Edition elements. Groups are ordered by name.
            foreach (var editionGroup in shortTitleGroup
                         .GroupBy(x => new
                         {
                             EditionName = x.Segment.Edition?.EditionName,
                             ALC = x.Segment.Edition?.ALC,
                             Classification = x.Segment.Edition?.Classification,
                             NATOOwnership = x.Segment.Edition?.NATOOwnership,
                             KeyUse = x.Segment.Edition?.KeyUse,
                             Register = x.Segment.Edition?.Register
                         })
                         .OrderBy(g => g.Key.EditionName))
            {
                // Dates and durations that are not in the grouping key come from the first
                // segment's edition. Missing numbers become 0 or -1, and missing strings become
                // empty.
                var firstEdition = editionGroup.First().Segment.Edition;

                var edition = new XElement("Edition",
                    new XAttribute("Edition", editionGroup.Key.EditionName ?? ""),
                    new XAttribute("ALC", editionGroup.Key.ALC ?? 0),
                    new XAttribute("Classification", editionGroup.Key.Classification ?? 0),
                    new XAttribute("NATOOwnership", editionGroup.Key.NATOOwnership ?? 0),
                    new XAttribute("KeyUse", editionGroup.Key.KeyUse ?? 0),
                    new XAttribute("EffectiveDate", firstEdition?.EffectiveDate ?? ""),
                    new XAttribute("SupersessionDate", firstEdition?.SupersessionDate ?? ""),
                    new XAttribute("SupersessionDuration", firstEdition?.SupersessionDuration ?? ""),
                    new XAttribute("SupersessionUnits", firstEdition?.SupersessionUnits ?? -1),
                    new XAttribute("CryptoDuration", firstEdition?.CryptoDuration ?? ""),
                    new XAttribute("CryptoUnits", firstEdition?.CryptoUnits ?? -1),
                    new XAttribute("Register", editionGroup.Key.Register ?? 0)
                );

                // UIDs count from 1 within each Edition element in segment-number order. For
                // example, segments 7 and 4 get UIDs 2 and 1.
                var ordinal = 1;
                foreach (var assignedLocation in editionGroup.OrderBy(x => x.Segment.Number))
                {
                    var segment = assignedLocation.Segment;
                    // EncryptedKeySize is the byte length after Base64 decoding: a 44-character
                    // value encoding 32 bytes gives 32, and null or empty gives 0. Invalid Base64
                    // throws FormatException, which ExportToXmlAsync catches and reports.
                    var clearKey = string.IsNullOrEmpty(segment.EncryptedKey)
                        ? Array.Empty<byte>()
                        : Convert.FromBase64String(segment.EncryptedKey);
                    // KeyType is taken from the edition's KeyUse. The other fixed attributes are
                    // written the same way for every segment.
                    var segmentElement = new XElement("Segment",
                        new XAttribute("UID", ordinal++),
                        new XAttribute("KeySource", 75),
                        new XAttribute("KeyStatus", 1),
                        new XAttribute("KeyType", segment.Edition?.KeyUse ?? 0),
                        new XAttribute("Number", segment.Number),
                        new XAttribute("SegmentEffectiveDate", segment.SegmentEffectiveDate ?? ""),
                        new XAttribute("SegmentExpirationDate", segment.SegmentExpirationDate ?? ""),
                        new XAttribute("TextID", segment.TextID ?? ""),
                        new XAttribute("EncryptorRegister", "0000000000"),
                        new XAttribute("EncryptorSegment", "0"),
                        new XAttribute("EncryptedKeySize", clearKey.Length),
                        new XAttribute("EncryptedKey", segment.EncryptedKey ?? ""),
                        new XAttribute("Content-Encoding", "Base64"),
                        new XAttribute("EncryptionType", "1"));
                    var tagNode = assignedLocation.Location.IsTr
                        ? BuildTrTagNode(assignedLocation.Location, segment)
                        : BuildMidsJtrsNode(assignedLocation.Location, segment);
                    // Locations without resolved control fields get a Segment element with no tag
                    // node.
                    if (tagNode != null)
                        segmentElement.Add(tagNode);
                    edition.Add(segmentElement);
                }

                shortTitle.Add(edition);
            }

            yield return shortTitle;
        }
    }

    /// <summary>The &lt;MIDSJTRS&gt; tag node of a segment, built from the template's control fields.</summary>
    private static XElement? BuildMidsJtrsNode(AssignedLocationInfo location, Segment segment)
    {
        // ParseHex strips every '0x' or '0X' and parses the rest as hexadecimal. For example,
        // '0x1F' gives 31 and '10' gives 16, while null, empty or non-hex text gives 0.
        static long ParseHex(string? s) =>
            long.TryParse((s ?? "").Replace("0x", "").Replace("0X", ""), NumberStyles.HexNumber, null, out var value)
                ? value : 0L;

        var fields = location.ControlFields;
        // V returns a field's raw value by exact name, or empty when the field is absent. It is
        // only called after the null check below.
        string V(string name) => fields!.FirstOrDefault(f => f.FieldName == name)?.Value ?? "";

        if (fields == null) return null;

        // KeySlot is copied as raw text. WaveformInstanceID uses the location's effective WII when
        // non-empty, otherwise the template field's text. The start time is converted from the
        // edition's effective date.
        return new XElement("MIDSJTRS",
            new XAttribute("UID", 1),
            new XAttribute("SegmentUID", segment.SegmentId),
            new XAttribute("EquipmentUID", location.InstanceId),
            new XAttribute("LocationUID", location.AssignmentId),
            new XAttribute("KeyFunction", KeyFunctionName(ParseHex(V("Key Function")))),
            new XAttribute("Classification", ParseHex(V("Classification"))),
            new XAttribute("Compartment", ParseHex(V("Compartment"))),
            new XAttribute("CISAffCryptoDevice", ParseHex(V("CEA Affiliation"))),
            new XAttribute("CISAffAlgorithm", 0),
            new XAttribute("WaveformAff", ParseHex(V("Waveform Affiliation"))),
            new XAttribute("KeySlot", V("Key Slot Reference ID")),
            new XAttribute("UpdateMethod", ParseHex(V("Update Method"))),
            new XAttribute("UpdateRule", ParseHex(V("Update Rule"))),
            new XAttribute("UpdateCount", ParseHex(V("Update Count"))),
            new XAttribute("WaveformInstanceID", location.Wii.Length > 0 ? location.Wii : V("Waveform Instance ID")),
            new XAttribute("ECUKEKID", ParseHex(V("ECU KEK ID"))),
            new XAttribute("KeyEffStartTimeRule", "Operator"),
            new XAttribute("KeyEffStartTime", MIDSJTRSTagGenerationService.ConvertEffectiveDatePublic(segment.Edition?.EffectiveDate ?? "")),
            new XAttribute("KeyEffCryptoPeriod", ParseHex(V("Crypto Period"))),
            new XAttribute("KeyEffCryptoControlMethod", ParseHex(V("Control Method"))));
    }

    /// <summary>The &lt;TRTag&gt; node of a segment, built from the TR template's control fields.</summary>
    private static XElement? BuildTrTagNode(AssignedLocationInfo location, Segment segment)
    {
        static long ParseHex(string? s) =>
            long.TryParse((s ?? "").Replace("0x", "").Replace("0X", ""), NumberStyles.HexNumber, null, out var value)
                ? value : 0L;

        var fields = location.ControlFields;
        string V(string name) => fields!.FirstOrDefault(f => f.FieldName == name)?.Value ?? "";

        if (fields == null) return null;

        // A placeholder key slot takes the location number.
        var keySlot = V("Key Slot Reference ID");
        // Key slot text starting with '<<' takes the location number; any other text is parsed as
        // hex, so '0A' gives 10.
        uint keySlotReferenceId = keySlot.StartsWith("<<") ? (uint)location.LocationNumber : (uint)ParseHex(keySlot);
        long ecuKekId = ParseHex(V("ECU KEK ID"));
        var shortTitle = segment.Edition?.ShortTitle?.NationalShortTitle ?? "";
        // A zero ECU KEK ID is calculated from the short title, edition name and segment number.
        // This is skipped when the key function is 17 (0x11, 'ECU KEK' in KeyFunctionName) or when
        // the short title or edition is missing.
        if (ecuKekId == 0 && ParseHex(V("Key Function")) != 17 && shortTitle.Length > 0 && segment.Edition != null)
            ecuKekId = MIDS_JTRS_TagDecoder.CalculateECUKEKID(shortTitle, segment.Edition.EditionName, segment.Number);

        // WaveformInstanceID here is the template field's text, and SourceTagDataFormat is written
        // as 3 for every segment.
        return new XElement("TRTag",
            new XAttribute("UID", 1),
            new XAttribute("SegmentUID", segment.SegmentId),
            new XAttribute("EquipmentUID", location.InstanceId),
            new XAttribute("LocationUID", location.AssignmentId),
            new XAttribute("KeyFunction", KeyFunctionName(ParseHex(V("Key Function")))),
            new XAttribute("Classification", ParseHex(V("Classification"))),
            new XAttribute("Compartment", ParseHex(V("Compartment"))),
            new XAttribute("CEAAffiliation", ParseHex(V("CEA Affiliation"))),
            new XAttribute("WaveformAff", ParseHex(V("Waveform Affiliation"))),
            new XAttribute("KeySlotReferenceId", keySlotReferenceId),
            new XAttribute("UpdateMethod", ParseHex(V("Update Method"))),
            new XAttribute("UpdateRule", ParseHex(V("Update Rule"))),
            new XAttribute("UpdateCount", ParseHex(V("Update Count"))),
            new XAttribute("SourceTagDataFormat", 3),
            new XAttribute("WaveformInstanceID", V("Waveform Instance ID")),
            new XAttribute("ECUKEKID", ecuKekId),
            new XAttribute("KeyEffStartTime", TrTagEncoder.ConvertEffectiveDateToTrStartTime(segment.Edition?.EffectiveDate ?? "")),
            new XAttribute("KeyEffCryptoPeriod", ParseHex(V("Crypto Period"))),
            new XAttribute("KeyEffCryptoControlMethod", ParseHex(V("Control Method"))));
    }

    /// <summary>
    /// Known codes map to names; any other value is written as two-digit uppercase hex. For
    /// example, 0x0C gives 'TEK' and 48 gives '0x30'.
    /// </summary>
    private static string KeyFunctionName(long keyFunction) => keyFunction switch
    {
        0x05 => "KEK",
        0x0A => "QKEK",
        0x0C => "TEK",
        0x0F => "TSK",
        0x11 => "ECU KEK",
        0x17 => "AEK",
        0x1D => "FEK",
        0x20 => "KS1",
        0x23 => "KS0",
        _ => $"0x{keyFunction:X2}"
    };

    /// <summary>Exports the ECU instance (locations, templates, key and KEK associations) to JSON.</summary>
    [RelayCommand]
    private async Task ExportToJsonAsync()
    {
        if (SelectedInstance == null) return;

        var dialog = new Microsoft.Win32.SaveFileDialog
        {
            Title = "Export ECU Instance to JSON",
            Filter = "JSON (*.json)|*.json",
            FileName = SelectedInstance.Name + "_ECU.json"
        };
        if (dialog.ShowDialog() != true) return;

        try
        {
            var instanceId = SelectedInstance.EcuInstanceId;
            var assignments = await Task.Run(() => _ecuService.GetAssignments(instanceId));
            var keyStates = await Task.Run(() => _ecuService.GetKeyStates(instanceId));
            // Template names are read in one query into an id-to-name map. An id missing from the
            // map is exported with an empty name.
            var templateNames = await Task.Run(() =>
            {
                using var context = new KeyContext();
                return context.MIDSJTRSTagTemplates.ToDictionary(t => t.TemplateId, t => t.TemplateName);
            });

            var locations = new List<object>();
            var missingWii = new List<string>();
            foreach (var assignment in assignments)
            {
                var state = keyStates.FirstOrDefault(s => s.Assignment.AssignmentId == assignment.AssignmentId);
                var selection = state?.Selection ?? new EcuKeySelection();
                // Segments are only resolved for non-empty selections. They supply the segment
                // ids, and also the numbers when the selection covers all segments.
                var segments = selection.IsEmpty
                    ? new List<Segment>()
                    : await Task.Run(() => _ecuService.GetAssignedSegments(assignment.AssignmentId));

                if (!selection.IsEmpty && assignment.TemplateId.HasValue
                    && await LocationNeedsWiiAsync(SelectedInstance.EquipmentType, assignment.Location,
                                                   SelectedInstance.WiiValue, assignment.WiiOverride, assignment.TemplateId.Value))
                    missingWii.Add(assignment.Location);

                // Template, Key and Kek are null when absent and are written as JSON null values.
                locations.Add(new
                {
                    assignment.Location,
                    assignment.LocationNumber,
                    Description = EcuCatalog.GetLocationDescription(SelectedInstance.EquipmentType, assignment.Location),
                    assignment.KeyType,
                    TagType = EcuCatalog.TagTypeOf(SelectedInstance.EquipmentType, assignment.Location),
                    assignment.WiiOverride,
                    Template = assignment.TemplateId.HasValue
                        ? new { assignment.TemplateId, TemplateName = templateNames.GetValueOrDefault(assignment.TemplateId.Value, "") }
                        : null,
                    Key = selection.IsEmpty ? null : new
                    {
                        selection.ShortTitle,
                        selection.AllEditions,
                        selection.EditionNames,
                        selection.AllSegments,
                        SegmentNumbers = selection.AllSegments ? segments.Select(s => s.Number).ToList() : selection.SegmentNumbers,
                        SegmentIds = segments.Select(s => s.SegmentId).ToList()
                    },
                    Kek = state?.KekSelection == null ? null : new
                    {
                        state.KekSelection.ShortTitle,
                        state.KekSelection.AllEditions,
                        state.KekSelection.EditionNames,
                        state.KekSelection.AllSegments,
                        SegmentNumbers = state.KekSelection.AllSegments ? null : state.KekSelection.SegmentNumbers
                    }
                });
            }

            // The WII block comes after all locations are gathered, so the message lists every
            // affected location at once.
            if (missingWii.Count > 0)
            {
                var msg = "Export blocked - no WII (network name) is defined for: "
                          + string.Join(", ", missingWii)
                          + ". Set the instance's WII (Network Name) field or per-location WII overrides first.";
                StatusMessage = msg;
                AddOutput(msg);
                return;
            }

            var document = new
            {
                SelectedInstance.Name,
                SelectedInstance.EquipmentType,
                SelectedInstance.WiiValue,
                SelectedInstance.CreatedAt,
                ExportedAt = DateTime.Now,
                Locations = locations
            };
            // Output is indented. The relaxed encoder writes characters such as apostrophes and
            // non-ASCII letters without escaping them.
            var options = new JsonSerializerOptions
            {
                WriteIndented = true,
                Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
            };
            // WriteAllTextAsync replaces any existing file at the chosen path.
            await File.WriteAllTextAsync(dialog.FileName, JsonSerializer.Serialize(document, options));

            StatusMessage = "Exported to " + dialog.FileName;
            AddOutput("Exported the ECU instance to '" + dialog.FileName + "'.");
        }
        catch (Exception ex)
        {
            StatusMessage = "Error exporting JSON: " + ex.Message;
            AddOutput("JSON export error: " + ex.Message);
        }
    }

    private void AddOutput(string line)
    {
        // Lines are queued onto the dispatcher, so AddOutput can be called from worker threads and
        // progress callbacks. Each line appears once the current UI work has finished.
        System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() => ListboxResults.Add(line)));
    }

    /// <summary>An assigned location with its resolved segments and template control fields, as exported.</summary>
    public class AssignedLocationInfo
    {
        /// <summary>
        /// Plain fields filled by ExportToXmlAsync and read by the static XML builders, so the
        /// export needs nothing from the view model.
        /// </summary>
        public int AssignmentId;
        public int LocationNumber;
        public int InstanceId;
        public int? TemplateId;
        public bool IsTr;
        /// <summary>
        /// The effective WII; an empty value means the template field is used instead.
        /// </summary>
        public string Wii = string.Empty;
        /// <summary>
        /// Null when the location has no template or the template id is not found; no tag node is
        /// then written.
        /// </summary>
        public List<MIDSJTRSTemplateField>? ControlFields;
        public string Location = string.Empty;
        public EcuKeySelection Selection = new EcuKeySelection();
        public List<Segment> Segments = new List<Segment>();
    }
}
