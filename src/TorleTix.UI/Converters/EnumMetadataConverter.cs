/*
 * Reads EnumMetadataAttribute from the enum member's field. It returns the attribute's Name, or,
 * when the converter parameter names a property of the attribute, that property's value read
 * through reflection. When a step finds nothing, the result falls back first to Name and then to
 * the enum value itself.
 */
using TorleTix.UI.Helpers.Attributes;
using System;
using System.Globalization;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Data;

namespace TorleTix.UI.Converters;
public class EnumMetadataConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is not Enum enumValue)
            return value;

        // The field is looked up by the value's ToString. A combined flags value ("A, B") or an
        // undefined number has no such field, so metadata is null and the value comes back
        // unchanged.
        var enumInfo = value.GetType().GetField(value.ToString());
        var metadata = enumInfo?.GetCustomAttribute<EnumMetadataAttribute>();

        if (parameter is not string propertyName || string.IsNullOrEmpty(propertyName))
            return metadata?.Name ?? value;

        // Use reflection to get the property value from the metadata
        var property = metadata?.GetType().GetProperty(propertyName);
        var propertyValue = property?.GetValue(metadata);

        // A property that exists but holds null also falls back to Name.
        return propertyValue ?? metadata?.Name ?? value;

    }
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotImplementedException();
}
