using ReceivedKeyProcessorApp.Services;

namespace ReceivedKeyProcessorApp.ViewModels;

/// <summary>The MIDS JTRS tag templates list.</summary>
public class MIDSJTRSTagTemplateViewModel(MIDSJTRSTagTemplateService templateService)
    : TagTemplateListViewModel(templateService.GetAllTemplatesAsync);
