/*
 * Wraps one template field model so a view can bind to it. Each property reads and writes straight
 * through to the wrapped model, and a change notification is raised only when the new value
 * differs. At construction the field's name picks one fixed option list to feed a dropdown, either
 * hex codes with labels or slot labels R001 to R124. Fields whose names match no case keep an
 * empty list. The displayed value goes through the injected placeholder service, which decides
 * whether the raw value is a placeholder and, if so, supplies its readable name. A small
 * value/label pair type for time choices sits alongside.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;
using ReceivedKeyProcessorApp.Services;
using System.Collections.ObjectModel;
using ReceivedKeyProcessorApp.Domain.Models;
using ReceivedKeyProcessorApp.Models;

namespace ReceivedKeyProcessorApp.ViewModels
{
    /// <summary>
    /// Holds no copy of the field data, only a reference to the model. A change made elsewhere to
    /// the same model object shows up here on the next read, but without a change notification.
    /// </summary>
    public class MIDSJTRSTemplateFieldViewModel : ObservableObject
    {
        /// <summary>
        /// The wrapped model. Every getter and setter works on it directly, and GetField hands back
        /// this same instance.
        /// </summary>
        private readonly MIDSJTRSTemplateField _field;
        /// <summary>
        /// Used only by DisplayValue and IsPlaceholder, to classify the current value and name
        /// placeholder values.
        /// </summary>
        private readonly PlaceholderResolutionService _placeholderService;

        // Enum options for dropdown fields
        public ObservableCollection<EnumOption> EnumOptions { get; set; } = new ObservableCollection<EnumOption>();

        /// <summary>
        /// Option lists are built here, once. A later change to FieldName through its setter does
        /// not rebuild EnumOptions, so the dropdown keeps the list chosen for the name given at
        /// construction.
        /// </summary>
        public MIDSJTRSTemplateFieldViewModel(MIDSJTRSTemplateField field, PlaceholderResolutionService placeholderService)
        {
            _field = field;
            _placeholderService = placeholderService;
            
            // Populate enum options for enum-type fields
            PopulateEnumOptions();
        }
        
        /// <summary>
        /// Populates the EnumOptions collection based on the field name
        /// </summary>
        private void PopulateEnumOptions()
        {
            // Clear any existing options
            EnumOptions.Clear();
            
            // Populate options based on field name
            switch (_field.FieldName)
            {
                // Names are matched exactly and case-sensitively. For example, "key function", or
                // "Key Function" with a trailing space, falls through every case and leaves
                // EnumOptions empty, which makes HasEnumOptions false.
                case "Key Function":
                    // Each case replaces the property with a newly built collection rather than
                    // filling the one just cleared. No change notification is raised for
                    // EnumOptions, and none is needed because this runs from the constructor.
                    EnumOptions = GetKeyFunctionOptions();
                    break;
                case "Classification":
                    EnumOptions = GetClassificationOptions();
                    break;
                case "Compartment":
                    EnumOptions = GetCompartmentOptions();
                    break;
                case "CEA Affiliation":
                    EnumOptions = GetCEAAffiliationOptions();
                    break;
                case "Crypto Period":
                    EnumOptions = GetCryptoPeriodOptions();
                    break;
                case "Control Method":
                    EnumOptions = GetControlMethodOptions();
                    break;
                case "Update Method":
                    EnumOptions = GetUpdateMethodOptions();
                    break;
                case "Update Rule":
                    EnumOptions = GetUpdateRuleOptions();
                    break;
                case "Waveform Affiliation":
                    EnumOptions = GetWaveformAffiliationOptions();
                    break;
                // This is the only list built by a loop instead of a fixed table, and the only one
                // whose values are not all hex codes.
                case "Key Slot Reference ID":
                    EnumOptions = GetKeySlotReferenceIdOptions();
                    break;
            }
        }
        
        // Get enum options for Key Function
        private ObservableCollection<EnumOption> GetKeyFunctionOptions()
        {
            // Value holds the hex code as text, and DisplayText starts with the same code followed
            // by its label. Codes are not contiguous, so only the listed codes appear as choices;
            // 0x01, for instance, is absent.
            return new ObservableCollection<EnumOption>
            {
                new EnumOption { Value = "0x00", DisplayText = "0x00 - Not Defined" },
                new EnumOption { Value = "0x03", DisplayText = "0x03 - FIREFLY/CROSSTALK KEY (Basic Only)" },
                new EnumOption { Value = "0x05", DisplayText = "0x05 - Key Encryption Key (KEK)" },
                new EnumOption { Value = "0x06", DisplayText = "0x06 - Key Production Key (KPK)" },
                new EnumOption { Value = "0x09", DisplayText = "0x09 - Message Signature Key (MSK)" },
                new EnumOption { Value = "0x0A", DisplayText = "0x0A - QUADRANT Key Encryption Key (QKEK)" },
                new EnumOption { Value = "0x0C", DisplayText = "0x0C - Traffic Encryption Key (TEK)" },
                new EnumOption { Value = "0x0F", DisplayText = "0x0F - Transmission Security Key (TSK)" },
                new EnumOption { Value = "0x11", DisplayText = "0x11 - ECU Key Encryption Key (ECU KEK)" },
                new EnumOption { Value = "0x12", DisplayText = "0x12 - FIREFLY Key in Enhanced Format" },
                new EnumOption { Value = "0x14", DisplayText = "0x14 - Enhanceable Basic-format FIREFLY Key" },
                new EnumOption { Value = "0x17", DisplayText = "0x17 - Algorithm Encryption Key" },
                new EnumOption { Value = "0x18", DisplayText = "0x18 - Algorithm Signing Modulus" },
                new EnumOption { Value = "0x1B", DisplayText = "0x1B - Initial KEK (DS-100-2)" },
                new EnumOption { Value = "0x1D", DisplayText = "0x1D - File Encryption Key (FEK)" },
                new EnumOption { Value = "0x1E", DisplayText = "0x1E - Reserved for Standardized Use" },
                new EnumOption { Value = "0x20", DisplayText = "0x20 - KS1" },
                new EnumOption { Value = "0x23", DisplayText = "0x23 - Unknown/KS0" },
                new EnumOption { Value = "0x2D", DisplayText = "0x2D - FIREFLY Vector (Traffic Encryption)" },
                new EnumOption { Value = "0x2E", DisplayText = "0x2E - FIREFLY Vector (Key Encryption)" },
                new EnumOption { Value = "0x30", DisplayText = "0x30 - CSS Class 3 Device Certificate" },
                new EnumOption { Value = "0x33", DisplayText = "0x33 - Linux Class 3 Device Certificate" },
                new EnumOption { Value = "0x35", DisplayText = "0x35 - DoD Root Certificate" },
                new EnumOption { Value = "0x36", DisplayText = "0x36 - RCDD UBTEK" },
                new EnumOption { Value = "0x3D", DisplayText = "0x3D - MKEK" },
                new EnumOption { Value = "0x3F", DisplayText = "0x3F - Not Applicable" }
            };
        }
        
        // Get enum options for Classification
        private ObservableCollection<EnumOption> GetClassificationOptions()
        {
            // Same Value/DisplayText shape as the key function list, with eight entries. Here 0x3F
            // is the not-applicable entry, whereas the compartment list uses 0xFF for that role.
            return new ObservableCollection<EnumOption>
            {
                new EnumOption { Value = "0x00", DisplayText = "0x00 - Not Defined" },
                new EnumOption { Value = "0x03", DisplayText = "0x03 - Unclassified" },
                new EnumOption { Value = "0x05", DisplayText = "0x05 - FOUO (For Official Use Only)" },
                new EnumOption { Value = "0x06", DisplayText = "0x06 - Restricted" },
                new EnumOption { Value = "0x09", DisplayText = "0x09 - Confidential" },
                new EnumOption { Value = "0x0A", DisplayText = "0x0A - Secret" },
                new EnumOption { Value = "0x0C", DisplayText = "0x0C - Top Secret" },
                new EnumOption { Value = "0x3F", DisplayText = "0x3F - Not Applicable" }
            };
        }
        
        // Get enum options for Compartment
        private ObservableCollection<EnumOption> GetCompartmentOptions()
        {
            // Codes from 0x00 up to 0x2B are listed with gaps, then the list jumps to 0xFF for not
            // applicable. A stored value outside these codes matches no entry.
            return new ObservableCollection<EnumOption>
            {
                new EnumOption { Value = "0x00", DisplayText = "0x00 - Not Defined" },
                new EnumOption { Value = "0x03", DisplayText = "0x03 - US ONLY" },
                new EnumOption { Value = "0x05", DisplayText = "0x05 - ALLIED" },
                new EnumOption { Value = "0x06", DisplayText = "0x06 - NATO" },
                new EnumOption { Value = "0x09", DisplayText = "0x09 - NATO ATOMAL" },
                new EnumOption { Value = "0x0A", DisplayText = "0x0A - INTEL Sources" },
                new EnumOption { Value = "0x0C", DisplayText = "0x0C - Coalition" },
                new EnumOption { Value = "0x0F", DisplayText = "0x0F - US Agency" },
                new EnumOption { Value = "0x11", DisplayText = "0x11 - Public Safety" },
                new EnumOption { Value = "0x12", DisplayText = "0x12 - CCEB" },
                new EnumOption { Value = "0x14", DisplayText = "0x14 - Special Access 1" },
                new EnumOption { Value = "0x17", DisplayText = "0x17 - Special Access 2" },
                new EnumOption { Value = "0x18", DisplayText = "0x18 - Special Access 3" },
                new EnumOption { Value = "0x1B", DisplayText = "0x1B - Special Access 4" },
                new EnumOption { Value = "0x1D", DisplayText = "0x1D - Special Access 5" },
                new EnumOption { Value = "0x1E", DisplayText = "0x1E - Coalition 2" },
                new EnumOption { Value = "0x21", DisplayText = "0x21 - Coalition 3" },
                new EnumOption { Value = "0x22", DisplayText = "0x22 - Coalition 4" },
                new EnumOption { Value = "0x24", DisplayText = "0x24 - Coalition 5" },
                new EnumOption { Value = "0x27", DisplayText = "0x27 - Coalition 6" },
                new EnumOption { Value = "0x28", DisplayText = "0x28 - Coalition 7" },
                new EnumOption { Value = "0x2B", DisplayText = "0x2B - Coalition 8" },
                new EnumOption { Value = "0xFF", DisplayText = "0xFF - Not Applicable" }
            };
        }

        // Get enum options for CEA Affiliation
        private ObservableCollection<EnumOption> GetCEAAffiliationOptions()
        {
            // Unlike most lists here, this one has no "Not Defined" entry at 0x00; its first
            // choice is 0x01. A field value of 0x00 therefore matches none of these options.
            return new ObservableCollection<EnumOption>
            {
                new EnumOption { Value = "0x01", DisplayText = "0x01 - AEC160" },
                new EnumOption { Value = "0x0A", DisplayText = "0x0A - Link 16CM" },
                new EnumOption { Value = "0x41", DisplayText = "0x41 - KIV6" },
                new EnumOption { Value = "0x6D", DisplayText = "0x6D - MIDS JTRS" },
                new EnumOption { Value = "0xA2", DisplayText = "0xA2 - Link16CM (Primary)" },
                new EnumOption { Value = "0xA8", DisplayText = "0xA8 - Link16SYS" },
                new EnumOption { Value = "0xE1", DisplayText = "0xE1 - MEDLEY" },
                new EnumOption { Value = "0xE2", DisplayText = "0xE2 - BATON" },
                new EnumOption { Value = "0xE3", DisplayText = "0xE3 - ACCORDION" },
                new EnumOption { Value = "0xE4", DisplayText = "0xE4 - AES" },
                new EnumOption { Value = "0xEF", DisplayText = "0xEF - JOSEKI" },
                new EnumOption { Value = "0xFF", DisplayText = "0xFF - Not Applicable" }
            };
        }

        // Get enum options for Crypto Period
        private ObservableCollection<EnumOption> GetCryptoPeriodOptions()
        {
            // Codes run contiguously from 0x00 to 0x07, each naming a period length. Here 0x00
            // means operator controlled, not undefined.
            return new ObservableCollection<EnumOption>
            {
                new EnumOption { Value = "0x00", DisplayText = "0x00 - Operator Controlled" },
                new EnumOption { Value = "0x01", DisplayText = "0x01 - 1 Day" },
                new EnumOption { Value = "0x02", DisplayText = "0x02 - 1 Week" },
                new EnumOption { Value = "0x03", DisplayText = "0x03 - 1 Month" },
                new EnumOption { Value = "0x04", DisplayText = "0x04 - 3 Months" },
                new EnumOption { Value = "0x05", DisplayText = "0x05 - 6 Months" },
                new EnumOption { Value = "0x06", DisplayText = "0x06 - 1 Year" },
                new EnumOption { Value = "0x07", DisplayText = "0x07 - Indefinite" }
            };
        }

        // Get enum options for Control Method
        private ObservableCollection<EnumOption> GetControlMethodOptions()
        {
            // Only four contiguous codes, 0x00 to 0x03. As in the crypto period list, 0x00 means
            // operator controlled rather than undefined.
            return new ObservableCollection<EnumOption>
            {
                new EnumOption { Value = "0x00", DisplayText = "0x00 - Operator Controlled" },
                new EnumOption { Value = "0x01", DisplayText = "0x01 - Waveform Controlled" },
                new EnumOption { Value = "0x02", DisplayText = "0x02 - Auto Expire Rollover" },
                new EnumOption { Value = "0x03", DisplayText = "0x03 - New Mission Load" }
            };
        }

        // Get enum options for Update Method
        private ObservableCollection<EnumOption> GetUpdateMethodOptions()
        {
            // In this list, 0x04 is the not-applicable entry, placed directly after the last
            // defined method rather than at a high code like 0xFF.
            return new ObservableCollection<EnumOption>
            {
                new EnumOption { Value = "0x00", DisplayText = "0x00 - Not Defined" },
                new EnumOption { Value = "0x01", DisplayText = "0x01 - On Command" },
                new EnumOption { Value = "0x02", DisplayText = "0x02 - Per CEA Rules" },
                new EnumOption { Value = "0x03", DisplayText = "0x03 - Per Waveform Rules" },
                new EnumOption { Value = "0x04", DisplayText = "0x04 - Not Applicable" }
            };
        }

        // Get enum options for Update Rule
        private ObservableCollection<EnumOption> GetUpdateRuleOptions()
        {
            // Seven contiguous codes from 0x00 to 0x06, with 0x00 as the undefined entry. There is
            // no not-applicable choice.
            return new ObservableCollection<EnumOption>
            {
                new EnumOption { Value = "0x00", DisplayText = "0x00 - Not Defined" },
                new EnumOption { Value = "0x01", DisplayText = "0x01 - Operator Command" },
                new EnumOption { Value = "0x02", DisplayText = "0x02 - Waveform Command" },
                new EnumOption { Value = "0x03", DisplayText = "0x03 - Automatic" },
                new EnumOption { Value = "0x04", DisplayText = "0x04 - Daily" },
                new EnumOption { Value = "0x05", DisplayText = "0x05 - Weekly" },
                new EnumOption { Value = "0x06", DisplayText = "0x06 - Monthly" }
            };
        }

        // Get enum options for Waveform Affiliation
        private ObservableCollection<EnumOption> GetWaveformAffiliationOptions()
        {
            // Codes run contiguously from 0x00 to 0x1C, then jump to 0xFF for a key that belongs
            // to no waveform.
            return new ObservableCollection<EnumOption>
            {
                new EnumOption { Value = "0x00", DisplayText = "0x00 - Not Defined" },
                new EnumOption { Value = "0x01", DisplayText = "0x01 - WNW" },
                new EnumOption { Value = "0x02", DisplayText = "0x02 - EPLRS/SADL" },
                new EnumOption { Value = "0x03", DisplayText = "0x03 - SINCGARS/ESIP" },
                new EnumOption { Value = "0x04", DisplayText = "0x04 - VHF/UHF LOS (AM/FM/PSK)" },
                new EnumOption { Value = "0x05", DisplayText = "0x05 - VHF/UHF FM/LMR" },
                new EnumOption { Value = "0x06", DisplayText = "0x06 - Cellular & PCS" },
                new EnumOption { Value = "0x07", DisplayText = "0x07 - HAVE QUICK I/II" },
                new EnumOption { Value = "0x08", DisplayText = "0x08 - SATURN" },
                new EnumOption { Value = "0x09", DisplayText = "0x09 - UHF SATCOM" },
                new EnumOption { Value = "0x0A", DisplayText = "0x0A - MUOS-CAI (Obj. UHF SATCOM)" },
                new EnumOption { Value = "0x0B", DisplayText = "0x0B - Mobile Satellite Service (MSS)" },
                new EnumOption { Value = "0x0C", DisplayText = "0x0C - Link-4A/TADIL-C" },
                new EnumOption { Value = "0x0D", DisplayText = "0x0D - Link-11A/TADIL-A (UHF/HF)" },
                new EnumOption { Value = "0x0E", DisplayText = "0x0E - Link-11B/TADIL-B" },
                new EnumOption { Value = "0x0F", DisplayText = "0x0F - Link-16/TADIL-J" },
                new EnumOption { Value = "0x10", DisplayText = "0x10 - Link-22/NILE" },
                new EnumOption { Value = "0x11", DisplayText = "0x11 - HF-ISB ALE" },
                new EnumOption { Value = "0x12", DisplayText = "0x12 - HF-SSB ALE AJ" },
                new EnumOption { Value = "0x13", DisplayText = "0x13 - STANAG 4193 (IFF)" },
                new EnumOption { Value = "0x14", DisplayText = "0x14 - STANAG 4529 (HF NB)" },
                new EnumOption { Value = "0x15", DisplayText = "0x15 - STANAG 5066 (HF MSG)" },
                new EnumOption { Value = "0x16", DisplayText = "0x16 - DWTS" },
                new EnumOption { Value = "0x17", DisplayText = "0x17 - Soldier Radio" },
                new EnumOption { Value = "0x18", DisplayText = "0x18 - COBRA" },
                new EnumOption { Value = "0x19", DisplayText = "0x19 - IBS-M" },
                new EnumOption { Value = "0x1A", DisplayText = "0x1A - BOWMAN HF" },
                new EnumOption { Value = "0x1B", DisplayText = "0x1B - BOWMAN VHF" },
                new EnumOption { Value = "0x1C", DisplayText = "0x1C - BOWMAN UHF" },
                new EnumOption { Value = "0xFF", DisplayText = "0xFF - Non-Waveform System Key" }
            };
        }
        
        // Get enum options for Key Slot Reference ID
        private ObservableCollection<EnumOption> GetKeySlotReferenceIdOptions()
        {
            // Builds 125 options: one undefined entry whose Value is the literal string
            // "0x00000000", then R001 to R124, where Value and DisplayText are identical. A value
            // chosen from this list can therefore be in either of two text forms.
            var options = new ObservableCollection<EnumOption>();
            
            // Add the "Not Defined (0x00000000)" option
            options.Add(new EnumOption { Value = "0x00000000", DisplayText = "Not Defined (0x00000000)" });
            
            // Add R001 through R124 options
            for (int i = 1; i <= 124; i++)
            {
                // The D3 format pads the number to three digits: i = 7 gives "R007", i = 42 gives
                // "R042", and i = 124 gives "R124". A loop bound above 999 would start producing
                // four-digit labels such as "R1000".
                options.Add(new EnumOption { Value = $"R{i:D3}", DisplayText = $"R{i:D3}" });
            }
            
            return options;
        }

        /// <summary>
        /// Writing a new name updates the model and announces FieldName only. The Is...Field flags
        /// below, which are derived from the name, are recomputed on their next read but are not
        /// announced.
        /// </summary>
        public string FieldName
        {
            get => _field.FieldName;
            set
            {
                // String inequality in C# compares contents ordinally, so assigning an equal
                // string writes nothing and raises no event.
                if (_field.FieldName != value)
                {
                    _field.FieldName = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// The setter follows the shared pattern: compare with the model, write, then notify.
        /// Because DisplayValue is computed from Value, the setter announces both Value and
        /// DisplayValue.
        /// </summary>
        public string Value
        {
            get => _field.Value;
            set
            {
                if (_field.Value != value)
                {
                    _field.Value = value;
                    OnPropertyChanged();
                    // Without this, a view bound to DisplayValue would keep showing the old
                    // resolved text. DisplayValue has no backing field and is only recomputed when
                    // a binding is told to read it again.
                    OnPropertyChanged(nameof(DisplayValue));
                }
            }
        }

        /// <summary>
        /// Same write-through pattern as the properties above. Repeated assignments of the same
        /// flag are ignored.
        /// </summary>
        public bool IsEditable
        {
            get => _field.IsEditable;
            set
            {
                if (_field.IsEditable != value)
                {
                    _field.IsEditable = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Stored on the model next to IsEditable. This class treats the two flags independently
        /// and does not set one from the other.
        /// </summary>
        public bool IsHardcoded
        {
            get => _field.IsHardcoded;
            set
            {
                if (_field.IsHardcoded != value)
                {
                    _field.IsHardcoded = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// This is the model's own Placeholder text. It is separate from the placeholder-service
        /// check applied to Value by IsPlaceholder and DisplayValue.
        /// </summary>
        public string Placeholder
        {
            get => _field.Placeholder;
            set
            {
                if (_field.Placeholder != value)
                {
                    _field.Placeholder = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Only stored and announced here. This class does not trim Value or check it against this
        /// length.
        /// </summary>
        public int MaxLength
        {
            get => _field.MaxLength;
            set
            {
                if (_field.MaxLength != value)
                {
                    _field.MaxLength = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// The array is read and written as one reference, so callers share the model's array
        /// rather than receiving a copy.
        /// </summary>
        public string[] SpecialValues
        {
            get => _field.SpecialValues;
            set
            {
                // Arrays are compared by reference. Assigning a new array with the same contents
                // still writes and notifies, while changing elements inside the current array
                // raises nothing.
                if (_field.SpecialValues != value)
                {
                    _field.SpecialValues = value;
                    OnPropertyChanged();
                    // HasSpecialValues is derived from this array, so it is announced as well. For
                    // example, going from null to a two-item array turns it from false to true,
                    // and an empty array keeps it false.
                    OnPropertyChanged(nameof(HasSpecialValues));
                }
            }
        }

        // Computed properties
        public bool HasSpecialValues => SpecialValues != null && SpecialValues.Length > 0;
        /// <summary>
        /// If the service judges Value to be a placeholder, its display name is shown; otherwise
        /// Value itself passes through unchanged. The service is consulted on every read, and
        /// nothing is cached.
        /// </summary>
        public string DisplayValue => _placeholderService.IsPlaceholder(Value) 
            ? _placeholderService.GetPlaceholderDisplayName(Value)
            : Value;
        /// <summary>
        /// Uses the same service call as the branch in DisplayValue, so both reflect the current
        /// Value at the moment of reading.
        /// </summary>
        public bool IsPlaceholder => _placeholderService.IsPlaceholder(Value);

        // Field-specific properties
        public bool IsStartTimeField => FieldName.Equals("Start Time", StringComparison.OrdinalIgnoreCase);
        /// <summary>
        /// This check and the Start Time check above call methods on FieldName directly, so they
        /// need a non-null name. Both require the whole name to match, ignoring case, so "start
        /// time" counts but "Start Time 2" does not.
        /// </summary>
        public bool IsWaveformInstanceIdField => FieldName.Equals("Waveform Instance ID", StringComparison.OrdinalIgnoreCase);
        /// <summary>
        /// A substring test that ignores case, so names such as "Header CRC" or "crc32" both set
        /// this flag.
        /// </summary>
        public bool IsCRCField => FieldName.Contains("CRC", StringComparison.OrdinalIgnoreCase);
        /// <summary>
        /// Also a substring test, so any name containing "ECU KEK ID" in any letter case, such as
        /// "Secondary ECU KEK ID", is flagged.
        /// </summary>
        public bool IsECUKEKIDField => FieldName.Contains("ECU KEK ID", StringComparison.OrdinalIgnoreCase);
        /// <summary>
        /// True only when the constructor's name switch hit one of its cases, because every list
        /// built there has at least one entry.
        /// </summary>
        public bool HasEnumOptions => EnumOptions.Count > 0;

        // Methods
        public MIDSJTRSTemplateField GetField() => _field;

        /// <summary>
        /// GetField, just above, returns the wrapped model itself, so values set through this view
        /// model are already on it. This method goes through the Value setter rather than the
        /// model, so the equality check and both notifications run just as for a binding write.
        /// </summary>
        public void UpdateValue(string newValue)
        {
            Value = newValue;
        }
    }

    /// <summary>
    /// A plain pair of an integer value and its display label, set once by the constructor. The
    /// properties have public setters but raise no change notifications.
    /// </summary>
    public class TimeOption
    {
        public int Value { get; set; }
        public string Display { get; set; }

        public TimeOption(int value, string display)
        {
            Value = value;
            Display = display;
        }
    }
}
