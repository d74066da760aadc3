using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ReceivedKeyProcessorApp.Domain.Entities;
using ReceivedKeyProcessorApp.Domain.Models;
using ReceivedKeyProcessorApp.Services;

namespace ReceivedKeyProcessorApp.ViewModels;

/// <summary>
/// ViewModel for the MIDS JTRS Template Editor dialog (the MIDS twin of
/// <see cref="TrTagTemplateEditorViewModel"/>): edits a stored template's name, description and
/// control/extension tag fields.
/// </summary>
public partial class MIDSJTRSTagTemplateEditorViewModel : ObservableObject
{
    private readonly MIDSJTRSTagTemplateService _templateService;
    private readonly PlaceholderResolutionService _placeholderService;
    /// <summary>
    /// InitializeExistingTemplate replaces this object, and the save writes its edits into that
    /// same instance.
    /// </summary>
    private MIDSJTRSTagTemplate _template = new();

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
    private bool _hasChanges;

    [ObservableProperty]
    private bool _isOperationInProgress;

    /// <summary>Raised when the dialog should close after a successful save.</summary>
    public event EventHandler? RequestClose;

    /// <summary>
    /// These handlers also fire for the assignments made in InitializeExistingTemplate, which is
    /// why that method resets HasChanges at its end.
    /// </summary>
    partial void OnTemplateNameChanged(string value) => HasChanges = true;

    partial void OnDescriptionChanged(string value) => HasChanges = true;

    public MIDSJTRSTagTemplateEditorViewModel(
        MIDSJTRSTagTemplateService templateService,
        PlaceholderResolutionService placeholderService)
    {
        _templateService = templateService;
        _placeholderService = placeholderService;
    }

    /// <summary>Initializes the editor for editing an existing template (saved in place).</summary>
    public void InitializeExistingTemplate(MIDSJTRSTagTemplate template)
    {
        _template = template;
        TemplateName = template.TemplateName;
        Description = template.Description;
        LoadFields(_templateService.GetControlTagFieldsFromJson(template.ControlTagFieldsJson),
                   _templateService.GetExtensionTagFieldsFromJson(template.ExtensionTagFieldsJson));
        HasChanges = false;
    }

    private void LoadFields(List<MIDSJTRSTemplateField> controlFields, List<MIDSJTRSTemplateField> extensionFields)
    {
        ControlTagFields.Clear();
        ExtensionTagFields.Clear();
        foreach (var (fields, target) in new[] { (controlFields, ControlTagFields), (extensionFields, ExtensionTagFields) })
        {
            foreach (var field in fields)
            {
                var vm = new MIDSJTRSTemplateFieldViewModel(field, _placeholderService);
                // Only changes to Value mark the template dirty; other property changes on a field
                // do not.
                vm.PropertyChanged += (_, e) =>
                {
                    if (e.PropertyName == nameof(MIDSJTRSTemplateFieldViewModel.Value))
                        HasChanges = true;
                };
                target.Add(vm);
            }
        }
    }

    /// <summary>Saves the template and closes the dialog.</summary>
    [RelayCommand]
    private async Task SaveTemplateAsync()
    {
        // This blocks a second save while one is awaiting. The finally block resets the flag,
        // including on the validation returns.
        if (IsOperationInProgress)
            return;

        try
        {
            IsOperationInProgress = true;
            var trimmedName = TemplateName.Trim();
            if (trimmedName.Length == 0)
            {
                PreviewMessage = "Template name is required.";
                return;
            }

            // Template names are the lookup key presets resolve by, so they must stay unique.
            using (var context = new Infrastructure.Data.KeyContext())
            {
                // The template's own row is excluded, so saving under its current name passes.
                if (context.MIDSJTRSTagTemplates.Any(t => t.TemplateName == trimmedName && t.TemplateId != _template.TemplateId))
                {
                    PreviewMessage = $"A template named '{trimmedName}' already exists - choose a different name.";
                    return;
                }
            }

            // _template is changed in place before the update. If UpdateTemplateAsync throws, the
            // object already holds the new values.
            _template.TemplateName = trimmedName;
            _template.Description = Description.Trim();
            _template.ControlTagFieldsJson = _templateService.SerializeFieldsToJson(ControlTagFields.Select(f => f.GetField()).ToList());
            _template.ExtensionTagFieldsJson = _templateService.SerializeFieldsToJson(ExtensionTagFields.Select(f => f.GetField()).ToList());
            await _templateService.UpdateTemplateAsync(_template);

            PreviewMessage = "Template updated successfully.";
            HasChanges = false;
            // The dialog closes only after a successful update. Validation and save errors keep it
            // open with the message.
            RequestClose?.Invoke(this, EventArgs.Empty);
        }
        catch (Exception ex)
        {
            PreviewMessage = $"Error saving template: {ex.Message}";
        }
        finally
        {
            IsOperationInProgress = false;
        }
    }

    /// <summary>Cancels editing without saving.</summary>
    [RelayCommand]
    private void Cancel()
    {
        // Fields are not restored and RequestClose is not raised; only the dirty flag and the
        // message change.
        HasChanges = false;
        PreviewMessage = "Changes discarded.";
    }

    /// <summary>
    /// Resets the fields to the seeded catalog defaults of the template's name, or to the default
    /// template for any other name. Does not persist - Save writes the reset.
    /// </summary>
    [RelayCommand]
    private void ResetToDefaults()
    {
        // The lookup uses the stored template name, not the name currently being edited in
        // TemplateName.
        var spec = MidsJtrsTemplateCatalog.BuildSpecs()
            .FirstOrDefault(s => MidsJtrsTemplateCatalog.TemplateName(s) == _template.TemplateName);
        var template = spec != null
            ? MidsJtrsTemplateCatalog.CreateTemplate(spec)
            : _templateService.CreateDefaultTemplate();
        LoadFields(_templateService.GetControlTagFieldsFromJson(template.ControlTagFieldsJson),
                   _templateService.GetExtensionTagFieldsFromJson(template.ExtensionTagFieldsJson));
        // LoadFields builds fresh field view models without raising Value changes, so the dirty
        // flag is set here explicitly.
        HasChanges = true;
        PreviewMessage = "Fields reset to default values.";
    }
}
