/*
 * Converts database date values to DateTime for WPF bindings, and dates back to text. Null,
 * DBNull, the "IRREGULAR" marker in any letter case and unparseable text all become null, so the
 * bound control shows no date.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace ReceivedKeyProcessorApp.DataBaseControls
{
    public class IrregularDateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || value is DBNull)
            {
                return null;
            }

            var dateValue = value.ToString();
            if (string.Equals(dateValue, "IRREGULAR", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            // Parsing uses the binding's culture, so the day and month order of the text depends
            // on it.
            if (DateTime.TryParse(dateValue, culture, DateTimeStyles.None, out var date))
            {
                return date;
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is DateTime date)
            {
                // Dates are written back as year-month-day text. Any other value, including null,
                // gives null.
                return date.ToString("yyyy-MM-dd");
            }

            return null;
        }
    }
}
