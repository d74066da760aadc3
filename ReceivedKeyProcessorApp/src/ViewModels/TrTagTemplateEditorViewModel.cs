using System.Collections.ObjectModel;
using System.Runtime.Versioning;
using System.Text;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ReceivedKeyProcessorApp.Domain.Entities;
using ReceivedKeyProcessorApp.Domain.Models;
using ReceivedKeyProcessorApp.Services;

namespace ReceivedKeyProcessorApp.ViewModels;

/// <summary>
/// ViewModel for the MIDSJTRS Template Editor dialog.
/// Manages template creation, editing, and field updates.
/// </summary>
public partial class TrTagTemplateEditorViewModel : ObservableObject
{
    #region Fields

    private readonly TrTagTemplateService _templateService;
    private readonly PlaceholderResolutionService _placeholderService;
    private MIDSJTRSTagTemplate _template;
    private bool _isNewTemplate;

    #endregion

    #region Observable Properties

    [ObservableProperty]
    private string _templateName = string.Empty;

    [ObservableProperty]
    private string _description = string.Empty;

    [ObservableProperty]
    private ObservableCollection<MIDSJTRSTemplateFieldViewModel> _controlTagFields = new();

    [ObservableProperty]
    private ObservableCollection<MIDSJTRSTemplateFieldViewModel> _extensionTagFields = new();

    [ObservableProperty]
    private string _previewMessage = string.Empty;

    [ObservableProperty]
    private bool _hasChanges = false;

    [ObservableProperty]
    private bool _isOperationInProgress = false;

    /// <summary>
    /// Raised when the dialog should close after a successful save.
    /// </summary>
    public event EventHandler? RequestClose;

    partial void OnTemplateNameChanged(string value)
    {
        HasChanges = true;
    }

    partial void OnDescriptionChanged(string value)
    {
        HasChanges = true;
    }

    #endregion

    #region Constructor

    /// <summary>
    /// Initializes TrTagTemplateEditorViewModel with required services.
    /// </summary>
    public TrTagTemplateEditorViewModel(
        TrTagTemplateService templateService,
        PlaceholderResolutionService placeholderService)
    {
        _templateService = templateService;
        _placeholderService = placeholderService;
    }

    #endregion

    #region Template Loading

    /// <summary>
    /// Initializes the editor for creating a new template.
    /// </summary>
    public void InitializeNewTemplate()
    {
        _isNewTemplate = true;
        _template = _templateService.CreateDefaultTemplate();
        TemplateName = "New TR Template";
        Description = string.Empty;
        LoadFieldsFromTemplate();
        // Setting the name and description above fires their change handlers, which set
        // HasChanges; it is cleared last so a freshly loaded template starts clean.
        HasChanges = false;
    }

    /// <summary>
    /// Initializes the editor for editing an existing template.
    /// </summary>
    public void InitializeExistingTemplate(MIDSJTRSTagTemplate template)
    {
        _isNewTemplate = false;
        // The caller's instance is kept and mutated in place on save, so GetTemplate returns the
        // same object with edited values.
        _template = template;
        TemplateName = template.TemplateName;
        Description = template.Description;
        LoadFieldsFromTemplate();
        // Same ordering as for a new template: the flag is reset only after all property
        // assignments have run.
        HasChanges = false;
    }

    /// <summary>
    /// Loads fields from template into the view collections.
    /// </summary>
    private void LoadFieldsFromTemplate()
    {
        // Both collections are cleared and refilled rather than replaced, so bound views keep the
        // same collection instances.
        ControlTagFields.Clear();
        ExtensionTagFields.Clear();

        // Load Control Tag fields
        var controlFields = _templateService.GetMiniTagFieldsFromJson(_template.ControlTagFieldsJson);
        foreach (var field in controlFields)
        {
            var vm = new MIDSJTRSTemplateFieldViewModel(field, _placeholderService);
            // Only Value edits mark the template dirty; other field property notifications are
            // ignored.
            vm.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(MIDSJTRSTemplateFieldViewModel.Value))
                    HasChanges = true;
            };
            ControlTagFields.Add(vm);
        }

        // Load Extension Tag fields
        var extensionFields = _templateService.GetExtensionTagFieldsFromJson(_template.ExtensionTagFieldsJson);
        foreach (var field in extensionFields)
        {
            var vm = new MIDSJTRSTemplateFieldViewModel(field, _placeholderService);
            vm.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(MIDSJTRSTemplateFieldViewModel.Value))
                    HasChanges = true;
            };
            ExtensionTagFields.Add(vm);
        }
    }

    #endregion

    #region Save/Cancel Commands

    /// <summary>
    /// Saves the template and closes the dialog.
    /// </summary>
    [RelayCommand]
    private async Task SaveTemplateAsync()
    {
        // Guards against a second save starting while the first is still awaiting the service,
        // which could otherwise run the duplicate check and insert twice.
        if (IsOperationInProgress)
            return;

        try
        {
            IsOperationInProgress = true;

            // Validate template name
            if (string.IsNullOrWhiteSpace(TemplateName))
            {
                PreviewMessage = "Template name is required.";
                // Returning here still runs the finally block, so the in-progress flag is always
                // cleared on validation failures.
                return;
            }

            // Reject names that already exist so templates can never collide -
            // template names are the lookup key presets resolve by.
            var trimmedName = TemplateName.Trim();
            using (var context = new Infrastructure.Data.KeyContext())
            {
                // The check excludes the template's own id, so saving an existing template under
                // its unchanged name is not a duplicate; comparison uses the trimmed name,
                // matching what gets stored.
                var duplicate = context.MIDSJTRSTagTemplates.Any(t =>
                    t.TemplateName == trimmedName && t.TemplateId != _template.TemplateId);
                if (duplicate)
                {
                    PreviewMessage = $"A template named '{trimmedName}' already exists - choose a different name.";
                    return;
                }
            }

            // Update template with current values
            _template.TemplateName = trimmedName;
            // Null description from the stored template would throw here; InitializeNewTemplate
            // sets it to empty.
            _template.Description = Description.Trim();

            // Serialize fields to JSON
            _template.ControlTagFieldsJson = _templateService.SerializeFieldsToJson(
                ControlTagFields.Select(f => f.GetField()).ToList());

            _template.ExtensionTagFieldsJson = _templateService.SerializeFieldsToJson(
                ExtensionTagFields.Select(f => f.GetField()).ToList());

            // Save to database
            if (_isNewTemplate)
            {
                await _templateService.CreateTemplateAsync(_template);
                PreviewMessage = "Template created successfully.";
            }
            else
            {
                await _templateService.UpdateTemplateAsync(_template);
                PreviewMessage = "Template updated successfully.";
            }

            // Cleared before raising RequestClose so a close handler that checks for unsaved
            // changes sees the saved state.
            HasChanges = false;
            RequestClose?.Invoke(this, EventArgs.Empty);
        }
        catch (Exception ex)
        {
            // Any failure, from the duplicate query or the create or update call, is reported in
            // the message area and leaves the dialog open with HasChanges unchanged.
            PreviewMessage = $"Error saving template: {ex.Message}";
        }
        finally
        {
            IsOperationInProgress = false;
        }
    }

    /// <summary>
    /// Cancels editing without saving.
    /// </summary>
    [RelayCommand]
    private void Cancel()
    {
        // Only clears the dirty flag and reports; edited fields and the template object are left
        // as they are.
        HasChanges = false;
        PreviewMessage = "Changes discarded.";
    }

    #endregion

    #region Template Actions

    /// <summary>
    /// Previews the template with its current field values.
    /// </summary>
    [RelayCommand]
    private void PreviewTemplate()
    {
        var sb = new StringBuilder();
        sb.AppendLine("=== TR Key Tag Template Preview ===");
        sb.AppendLine($"Name: {TemplateName}");
        sb.AppendLine($"Description: {Description}");
        sb.AppendLine();

        sb.AppendLine("--- Mini Tag Fields ---");
        foreach (var field in ControlTagFields)
        {
            sb.AppendLine($"{field.FieldName}: {field.DisplayValue}");
        }

        sb.AppendLine();
        sb.AppendLine("--- Extension Tag Fields ---");
        foreach (var field in ExtensionTagFields)
        {
            sb.AppendLine($"{field.FieldName}: {field.DisplayValue}");
        }

        PreviewMessage = sb.ToString();
    }

    /// <summary>
    /// Resets fields to the saved template values.
    /// </summary>
    [RelayCommand]
    private void ResetFields()
    {
        // Reloads from the template's stored JSON, which Save overwrites, so after a failed save
        // this restores the last serialized values.
        if (_template != null)
        {
            LoadFieldsFromTemplate();
            HasChanges = false;
            PreviewMessage = "Fields reset to saved values.";
        }
    }

    /// <summary>
    /// Resets the current template's fields back to the seeded catalog defaults
    /// (destroys user edits). Does not persist - Save writes the reset.
    /// </summary>
    [RelayCommand]
    private void ResetToDefaults()
    {
        // A template whose name matches a catalog spec gets that spec's fields back; any other
        // name, including a renamed or null template, falls back to the generic default template.
        var spec = TrTagTemplateCatalog.BuildSpecs()
            .FirstOrDefault(s => TrTagTemplateCatalog.TemplateName(s) == _template?.TemplateName);
        var template = spec != null
            ? TrTagTemplateCatalog.CreateTemplate(spec)
            : _templateService.CreateDefaultTemplate();

        var controlFields = _templateService.GetMiniTagFieldsFromJson(template.ControlTagFieldsJson);
        var extensionFields = _templateService.GetExtensionTagFieldsFromJson(template.ExtensionTagFieldsJson);

        ControlTagFields.Clear();
        ExtensionTagFields.Clear();

        // These field view models get no PropertyChanged handler, so later value edits after a
        // reset to defaults do not set HasChanges on their own; the flag stays true only because
        // of the assignment below.
        foreach (var field in controlFields)
            ControlTagFields.Add(new MIDSJTRSTemplateFieldViewModel(field, _placeholderService));

        foreach (var field in extensionFields)
            ExtensionTagFields.Add(new MIDSJTRSTemplateFieldViewModel(field, _placeholderService));

        // Unlike ResetFields, this marks the editor dirty, because the restored defaults differ
        // from what is stored and only Save writes them.
        HasChanges = true;
        PreviewMessage = "Fields reset to default values.";
    }

    #endregion

    /// <summary>
    /// Gets the current template.
    /// </summary>
    public MIDSJTRSTagTemplate GetTemplate()
    {
        return _template;
    }

    /// <summary>
    /// Gets whether this is a new template.
    /// </summary>
    public bool IsNewTemplate => _isNewTemplate;
}
