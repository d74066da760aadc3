using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json;
using Microsoft.Extensions.Logging;

namespace ReceivedKeyProcessorApp.Services
{
    /// <summary>
    /// Provides lookup functionality for equipment IDs. The mapping is loaded from an embedded JSON resource.
    /// </summary>
    public class EquipmentIdLookup
    {
        private readonly Dictionary<byte, string> _equipmentIds;
        private readonly ILogger<EquipmentIdLookup> _logger;

        /// <summary>
        /// Initializes a new instance of the EquipmentIdLookup class
        /// </summary>
        public EquipmentIdLookup(ILogger<EquipmentIdLookup> logger)
        {
            _logger = logger;
            // Created before loading so the lookup stays usable but empty when the resource is
            // missing or fails to parse.
            _equipmentIds = new Dictionary<byte, string>();
            LoadEquipmentIds();
        }

        /// <summary>
        /// Loads equipment IDs from embedded JSON resource
        /// </summary>
        private void LoadEquipmentIds()
        {
            // Load errors are logged and swallowed; the constructor never throws, and every lookup
            // then takes the unknown path.
            try
            {
                var assembly = Assembly.GetExecutingAssembly();
                // Must match the embedded resource's full manifest name; a renamed folder or
                // namespace yields null and only a warning.
                var resourceName = "ReceivedKeyProcessorApp.Resources.EquipmentIds.json";

                using (Stream? stream = assembly.GetManifestResourceStream(resourceName))
                {
                    if (stream == null)
                    {
                        _logger.LogWarning("EquipmentIds.json resource not found");
                        return;
                    }

                    using (var reader = new StreamReader(stream))
                    {
                        var json = reader.ReadToEnd();
                        var dictionary = JsonSerializer.Deserialize<Dictionary<string, string>>(json);
                        
                        if (dictionary != null)
                        {
                            foreach (var kvp in dictionary)
                            {
                                // Keys are parsed as hex with no "0x" prefix, e.g. "CC" gives 204.
                                // Keys that fail to parse or exceed FF are skipped silently.
                                if (byte.TryParse(kvp.Key, System.Globalization.NumberStyles.HexNumber, null, out byte id))
                                {
                                    // The indexer keeps the last value if two keys parse to the
                                    // same byte, e.g. "0C" and "C".
                                    _equipmentIds[id] = kvp.Value;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error loading Equipment IDs");
            }
        }

        /// <summary>
        /// Gets the name of an equipment ID
        /// </summary>
        /// <param name="id">The equipment ID (0x00-0xFF)</param>
        /// <param name="name">The name of the equipment ID</param>
        /// <returns>True if found, false otherwise</returns>
        public bool TryGetName(byte id, out string? name)
        {
            return _equipmentIds.TryGetValue(id, out name);
        }

        /// <summary>
        /// Gets the name of an equipment ID, returning a placeholder text if not found
        /// </summary>
        /// <param name="id">The equipment ID (0x00-0xFF)</param>
        /// <returns>The name of the equipment ID</returns>
        public string GetName(byte id)
        {
            if (TryGetName(id, out string? name))
                return name!;

            // Unknown IDs are shown as two-digit uppercase hex, e.g. 5 gives "Unknown (0x05)".
            return $"Unknown (0x{id:X2})";
        }

        /// <summary>
        /// Checks if the specified ID is a valid JMPS equipment ID
        /// </summary>
        /// <param name="id">The equipment ID to check</param>
        /// <returns>True if it's a valid JMPS equipment ID</returns>
        public bool IsValidJMPSId(byte id)
        {
            // Fixed list that does not consult the loaded JSON mapping, so an ID can be named yet
            // not pass here, or pass without a name.
            return id == 0xCC || id == 0xCD || id == 0xCE || 
                   id == 0xCF || id == 0xD0 || id == 0xD3;
        }
    }
}
