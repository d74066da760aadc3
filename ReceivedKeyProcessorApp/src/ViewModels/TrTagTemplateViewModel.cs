using ReceivedKeyProcessorApp.Services;

namespace ReceivedKeyProcessorApp.ViewModels;

/// <summary>The TR tag templates list (TrTagTemplatesControl).</summary>
public class TrTagTemplateViewModel(TrTagTemplateService templateService)
    : TagTemplateListViewModel(templateService.GetAllTemplatesAsync);
