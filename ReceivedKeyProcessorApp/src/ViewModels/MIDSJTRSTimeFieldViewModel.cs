using System;
using System.Text.RegularExpressions;
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Extensions.Logging;
using ReceivedKeyProcessorApp.ViewModels;

namespace ReceivedKeyProcessorApp.ViewModels
{
    /// <summary>
    /// ViewModel for MIDS JTRS Time fields with specialized date/time picker controls
    /// </summary>
    public partial class MIDSJTRSTimeFieldViewModel : MIDSJTRSTagFieldViewModel
    {
        private uint _originalStartTimeValue;

        /// <summary>
        /// Gets the original Start Time value for this field
        /// </summary>
        public uint OriginalStartTimeValue => _originalStartTimeValue;

        /// <summary>
        /// Gets or sets the start time mode (DateTime, OperatorControlled, or Immediate)
        /// </summary>
        [ObservableProperty]
        private StartTimeMode _startTimeMode;

        /// <summary>
        /// Gets or sets the selected date and time for DateTime mode
        /// </summary>
        [ObservableProperty]
        private DateTime? _selectedDateTime;

        /// <summary>
        /// Gets or sets the selected hour (0-23) for time selection
        /// </summary>
        [ObservableProperty]
        private int _selectedHour;

        /// <summary>
        /// Gets or sets the selected minute (0-59) for time selection
        /// </summary>
        [ObservableProperty]
        private int _selectedMinute;

        /// <summary>
        /// Gets or sets the selected second (0-59) for time selection
        /// </summary>
        [ObservableProperty]
        private int _selectedSecond;

        /// <summary>
        /// Gets a value indicating whether this field is a Start Time field
        /// </summary>
        public bool IsStartTimeField => FieldName == "Start Time";

        /// <summary>
        /// Gets the display value for the current state
        /// </summary>
        public string DisplayValue => GetDisplayValue();

        /// <summary>
        /// Gets the formatted current time for display in UI
        /// </summary>
        public string FormattedCurrentTime => GetFormattedCurrentTime();

        /// <summary>
        /// Hour options for the time dropdown (0-23)
        /// </summary>
        public ObservableCollection<TimeOption> HourOptions { get; } = new();

        /// <summary>
        /// Minute options for the time dropdown (0-59)
        /// </summary>
        public ObservableCollection<TimeOption> MinuteOptions { get; } = new();

        /// <summary>
        /// Second options for the time dropdown (0-59)
        /// </summary>
        public ObservableCollection<TimeOption> SecondOptions { get; } = new();

        public MIDSJTRSTimeFieldViewModel(string fieldName, string fieldValue, bool isEditable = true, string hexValue = "")
            : base(fieldName, fieldValue, isEditable, isCRC: false, hexValue, 16)
        {
            InitializeTimeOptions();
            
            // Parse the Start Time value from the format "Start Time (0x00000000)"
            _originalStartTimeValue = ParseStartTimeFromHexValue(hexValue);
            // The mode comes from the display text, not from the parsed hex number, so a value of
            // 0xFFFFFFFF with no "Immediate" word in the text still lands in DateTime mode.
            StartTimeMode = DetermineStartTimeModeFromDisplay(fieldValue);
            
            if (StartTimeMode == StartTimeMode.DateTime)
            {
                // Setting SelectedDateTime before the parts fires OnSelectedDateTimeChanged first;
                // each part assignment then rebuilds the value from the date plus the current
                // parts, so the order must stay date first.
                SelectedDateTime = ParseDateTimeFromDisplay(fieldValue);
                if (SelectedDateTime.HasValue)
                {
                    var parsed = SelectedDateTime.Value;
                    SelectedHour = parsed.Hour;
                    SelectedMinute = parsed.Minute;
                    SelectedSecond = parsed.Second;
                    SelectedDateTime = parsed;
                }
            }
        }

        /// <summary>
        /// Parses the Start Time hex value from the display format "Start Time (0x00000000)"
        /// </summary>
        /// <param name="fieldValue">The field value containing hex value in parentheses</param>
        /// <returns>The parsed hex value as uint, or uint.MaxValue (Immediate) if parsing fails</returns>
        private uint ParseStartTimeFromHexValue(string fieldValue)
        {
            if (string.IsNullOrWhiteSpace(fieldValue))
            {
                // uint.MaxValue is the same value shown for Immediate mode, 0xFFFFFFFF.
                return uint.MaxValue; // Default to Immediate
            }

            // Extract hex value from format "Start Time (0x00000000)"
            var hexMatch = Regex.Match(fieldValue, @"0[xX]([0-9A-Fa-f]+)");
            // Only the first "0x" run in the text is used; a run of more than eight hex digits
            // overflows uint, TryParse fails, and the value falls back to uint.MaxValue.
            if (hexMatch.Success && uint.TryParse(hexMatch.Groups[1].Value, System.Globalization.NumberStyles.HexNumber, null, out var parsedValue))
            {
                return parsedValue;
            }

            // Default to Immediate if parsing fails
            return uint.MaxValue;
        }

        private void InitializeTimeOptions()
        {
            // Initialize hour options (0-23)
            for (int i = 0; i < 24; i++)
            {
                // Each option pairs its number with two-digit text, for example 7 shown as "07".
                HourOptions.Add(new TimeOption(i, i.ToString("00")));
            }

            // Initialize minute options (0-59)
            for (int i = 0; i < 60; i++)
            {
                MinuteOptions.Add(new TimeOption(i, i.ToString("00")));
            }

            // Initialize second options (0-59)
            for (int i = 0; i < 60; i++)
            {
                SecondOptions.Add(new TimeOption(i, i.ToString("00")));
            }
        }

        private string GetDisplayValue()
        {
            return StartTimeMode switch
            {
                StartTimeMode.DateTime => SelectedDateTime.HasValue 
                    ? SelectedDateTime.Value.ToString("yyyy-MM-dd HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture) + " GMT" 
                    : string.Empty,
                StartTimeMode.OperatorControlled => "Operator Controlled (0x00000000)",
                StartTimeMode.Immediate => "Immediate (0xFFFFFFFF)",
                _ => string.Empty
            };
        }

        private string GetFormattedCurrentTime()
        {
            return SelectedDateTime.HasValue 
                ? SelectedDateTime.Value.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture) + " GMT"
                : string.Empty;
        }

        private StartTimeMode DetermineStartTimeModeFromDisplay(string displayValue)
        {
            if (string.IsNullOrWhiteSpace(displayValue))
                return StartTimeMode.Immediate;

            // "Operator Controlled" is checked before "Immediate", so a text holding both words
            // resolves to OperatorControlled.
            if (displayValue.Contains("Operator Controlled", StringComparison.OrdinalIgnoreCase))
                return StartTimeMode.OperatorControlled;

            if (displayValue.Contains("Immediate", StringComparison.OrdinalIgnoreCase))
                return StartTimeMode.Immediate;

            // Default to DateTime mode
            return StartTimeMode.DateTime;
        }

        private DateTime? ParseDateTimeFromDisplay(string displayValue)
        {
            if (string.IsNullOrWhiteSpace(displayValue))
                return null;

            // Extract date/time from format "2025-09-23 16:15:25.415 GMT"
            var cleanValue = displayValue.TrimEnd('G', 'M', 'T', ' ', '.');
            
            if (DateTime.TryParseExact(cleanValue, "yyyy-MM-dd HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var dateTime))
            {
                // The parsed value is marked UTC without any conversion, because the display text
                // is already given in GMT.
                return DateTime.SpecifyKind(dateTime, DateTimeKind.Utc);
            }

            // Try without milliseconds
            if (DateTime.TryParseExact(cleanValue, "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out dateTime))
            {
                return DateTime.SpecifyKind(dateTime, DateTimeKind.Utc);
            }

            return null;
        }

        private void UpdateDateTimeFromComponents()
        {
            // Changes to the parts before a date exists, or outside DateTime mode, are dropped
            // rather than creating a date.
            if (SelectedDateTime.HasValue && StartTimeMode == StartTimeMode.DateTime)
            {
                var date = SelectedDateTime.Value.Date;
                var timeSpan = new TimeSpan(SelectedHour, SelectedMinute, SelectedSecond);
                // Only the time of day is replaced; the date part is kept. For example, 2025-09-23
                // 16:15:25.415 with the hour set to 8 becomes 2025-09-23 08:15:25, and the
                // milliseconds are lost.
                SelectedDateTime = date.Add(timeSpan);
            }
        }

        public override void BeginEdit()
        {
            base.BeginEdit();
        }

        public override void EndEdit(bool restoreOriginal = false)
        {
            if (restoreOriginal)
            {
                // Restore original state
                StartTimeMode = DetermineStartTimeModeFromDisplay(_originalFieldValue);
                if (StartTimeMode == StartTimeMode.DateTime)
                {
                    SelectedDateTime = ParseDateTimeFromDisplay(_originalFieldValue);
                    if (SelectedDateTime.HasValue)
                    {
                        var restored = SelectedDateTime.Value;
                        SelectedHour = restored.Hour;
                        SelectedMinute = restored.Minute;
                        SelectedSecond = restored.Second;
                        SelectedDateTime = restored;
                    }
                }
            }

            // The base call runs last so the state restored above, and the FieldValue it sets, are
            // in place before the base class finishes the edit.
            base.EndEdit(restoreOriginal);
        }

        partial void OnStartTimeModeChanged(StartTimeMode value)
        {
            // Every mode change rewrites FieldValue, including the change made in the constructor,
            // so FieldValue is normalised to the display form as soon as the object is built.
            FieldValue = GetDisplayValue();
        }

        partial void OnSelectedDateTimeChanged(DateTime? value)
        {
            // A cleared date, or a date change outside DateTime mode, leaves FieldValue untouched.
            if (value.HasValue && StartTimeMode == StartTimeMode.DateTime)
            {
                FieldValue = GetDisplayValue();
            }
        }

        partial void OnSelectedHourChanged(int value)
        {
            UpdateDateTimeFromComponents();
        }

        partial void OnSelectedMinuteChanged(int value)
        {
            UpdateDateTimeFromComponents();
        }

        partial void OnSelectedSecondChanged(int value)
        {
            UpdateDateTimeFromComponents();
        }
    }
}
