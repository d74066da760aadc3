using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using ReceivedKeyProcessorApp.Domain.Entities;

namespace ReceivedKeyProcessorApp.ViewModels;

/// <summary>
/// A list of the stored tag templates of one kind (MIDS or TR) and the one selected for editing.
/// </summary>
public abstract partial class TagTemplateListViewModel : ObservableObject
{
    private readonly Func<Task<List<MIDSJTRSTagTemplate>>> _getTemplates;

    public ObservableCollection<MIDSJTRSTagTemplate> Templates { get; } = new();

    [ObservableProperty]
    private MIDSJTRSTagTemplate? _selectedTemplate;

    [ObservableProperty]
    private string _statusMessage = string.Empty;

    protected TagTemplateListViewModel(Func<Task<List<MIDSJTRSTagTemplate>>> getTemplates)
    {
        _getTemplates = getTemplates;
    }

    public Task InitializeAsync() => LoadTemplatesAsync();

    /// <summary>Reloads the list; the selection is kept when its template is still there.</summary>
    public async Task LoadTemplatesAsync()
    {
        try
        {
            var selectedId = SelectedTemplate?.TemplateId;
            var templates = await _getTemplates();
            Templates.Clear();
            foreach (var template in templates) Templates.Add(template);
            SelectedTemplate = Templates.FirstOrDefault(t => t.TemplateId == selectedId);
            StatusMessage = $"{Templates.Count} templates.";
        }
        catch (Exception ex)
        {
            StatusMessage = "Error loading templates: " + ex.Message;
        }
    }
}
