/*
 * Converts a double to text in the current culture and back, with NaN standing for an empty field
 * in both directions.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace TorleTix.UI.Converters;

public class DoubleToStringConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is not double vDoubleValue)
            throw new ArgumentException($"{value.GetType()} is not double value");

        return double.IsNaN(vDoubleValue) ? string.Empty : vDoubleValue.ToString(CultureInfo.CurrentCulture);
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is not string valueString)
            throw new ArgumentException($"{value.GetType()} is not string value");

        if (string.IsNullOrWhiteSpace(valueString))
            return double.NaN;

        // NumberStyles.Any also accepts currency symbols, thousands separators and exponents. Text
        // that still fails to parse, such as "1.2x", is returned as the original string, not as a
        // double.
        return double.TryParse(valueString, NumberStyles.Any, CultureInfo.CurrentCulture, out var doubleValue) ? doubleValue : value;
    }
}
