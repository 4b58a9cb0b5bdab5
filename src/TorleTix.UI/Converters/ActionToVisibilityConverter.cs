/*
 * Maps an ActionType value to Visible when it shares at least one flag bit with the ActionType
 * converter parameter, and to Collapsed otherwise or when either one is not an ActionType.
 */
using TorleTix.UI.Common.Enums;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace TorleTix.UI.Converters;
internal class ActionToVisibilityConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is not ActionType vActionType || parameter is not ActionType vParameter)
            return Visibility.Collapsed;

        // For example, a value with bits 0b011 and a parameter 0b010 give 0b010, which is
        // non-zero, so the result is Visible.
        return (vActionType & vParameter) != 0 ? Visibility.Visible : Visibility.Collapsed;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
