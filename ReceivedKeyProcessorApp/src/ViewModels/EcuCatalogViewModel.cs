/*
 * Loads the equipment list from EcuCatalog into a bindable collection. Each change of
 * SelectedEquipment rebuilds the Locations rows for that equipment. Load must run first: setting
 * SelectedEquipment to the first entry triggers LoadLocations through the setter. Each catalog
 * location is matched by name against the tag templates read through KeyContext. The result,
 * whether a row count, an unknown type or an exception message, is reported in StatusMessage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using ReceivedKeyProcessorApp.Domain.Entities;
using ReceivedKeyProcessorApp.Infrastructure.Data;
using ReceivedKeyProcessorApp.Services;

namespace ReceivedKeyProcessorApp.ViewModels;

/// <summary>
/// Read-only viewer for the ECU catalog.
/// Displays the catalog of equipment types and their associated physical locations,
/// typical key types, and tag types.
/// </summary>
public class EcuCatalogViewModel : ObservableObject
{
    public ObservableCollection<string> EquipmentTypes { get; } = new();
    public ObservableCollection<EcuCatalogLocationRow> Locations { get; } = new();

    private string _selectedEquipment = string.Empty;
    public string SelectedEquipment
    {
        get => _selectedEquipment;
        set
        {
            // Assigning the current value does nothing, so calling Load again with the same first
            // entry does not reload the locations.
            if (_selectedEquipment != value)
            {
                _selectedEquipment = value;
                OnPropertyChanged(nameof(SelectedEquipment));
                LoadLocations();
            }
        }
    }

    private string _statusMessage = string.Empty;
    public string StatusMessage
    {
        get => _statusMessage;
        set
        {
            if (_statusMessage != value)
            {
                _statusMessage = value;
                OnPropertyChanged(nameof(StatusMessage));
            }
        }
    }

    /// <summary>
    /// Populates the equipment catalogue list and selects the first entry.
    /// </summary>
    public void Load()
    {
        EquipmentTypes.Clear();
        foreach (var equipment in EcuCatalog.EquipmentTypes)
        {
            EquipmentTypes.Add(equipment);
        }

        // An empty catalog gives string.Empty, which leaves the Locations table empty.
        SelectedEquipment = EquipmentTypes.FirstOrDefault() ?? string.Empty;
    }

    private void LoadLocations()
    {
        Locations.Clear();
        // Rows are already cleared here, so an empty selection shows no rows, but StatusMessage
        // keeps its previous text.
        if (string.IsNullOrEmpty(SelectedEquipment))
        {
            return;
        }

        try
        {
            var catalog = EcuCatalog.GetLocations(SelectedEquipment);
            if (catalog == null)
            {
                StatusMessage = $"Unknown ECU type '{SelectedEquipment}'.";
                return;
            }

            // Resolve template names to IDs for the "Has Template" status
            Dictionary<int, string> templates;
            // The context is disposed once the dictionary is built, so all templates are read
            // again on every selection change.
            using (var context = new KeyContext())
            {
                templates = context.MIDSJTRSTagTemplates.ToDictionary(t => t.TemplateId, t => t.TemplateName);
            }

            foreach (var location in catalog)
            {
                // A location with no default template name, or a name that no template has, gets
                // null. For example, a name "X" matching template 7 gives TemplateId 7 and
                // TemplateName "X". If several templates share a name, the first in dictionary
                // order is used.
                int? templateId = location.DefaultTemplateName != null
                    ? templates.Where(kvp => kvp.Value == location.DefaultTemplateName).Select(kvp => (int?)kvp.Key).FirstOrDefault()
                    : null;

                Locations.Add(new EcuCatalogLocationRow
                {
                    Location = location.Location,
                    Description = location.Description,
                    KeyType = location.KeyType,
                    TagType = location.TagType,
                    TemplateName = templateId.HasValue ? templates[templateId.Value] : string.Empty,
                    TemplateId = templateId
                });
            }

            StatusMessage = $"{Locations.Count} locations for {SelectedEquipment}.";
        }
        catch (Exception ex)
        {
            // Rows added before the exception stay in Locations.
            StatusMessage = $"Error loading locations: {ex.Message}";
        }
    }

    public class EcuCatalogLocationRow
    {
        public int? TemplateId { get; init; }
        /// <summary>
        /// This is true only when the location's default template name matched a stored template.
        /// </summary>
        public bool HasTemplate => TemplateId.HasValue;
        public string Location { get; init; } = string.Empty;
        public string Description { get; init; } = string.Empty;
        public string KeyType { get; init; } = string.Empty;
        public string TagType { get; init; } = string.Empty;
        public string TemplateName { get; init; } = string.Empty;
    }
}
