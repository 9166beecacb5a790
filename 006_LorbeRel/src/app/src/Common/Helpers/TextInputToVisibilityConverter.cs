/*
 * Decides a control's visibility from two bound booleans: if either the first value or the second
 * flag is true, the result is Visible, and anything else gives Hidden. Converting back is not
 * supported.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace TordeNia.Widget.Themes
{
    public class TextInputToVisibilityConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Always test MultiValueConverter inputs for non-null
            // (to avoid crash bugs for views in the designer)
            if (values[0] is bool propertyVal && values[1] is bool inverse)
            {
                bool res = inverse == true;
                if (propertyVal == true || res == true)
                {
                    return Visibility.Visible;
                }
            }
            // Reached when both are false or either value is not a bool; for example, false and
            // false gives Hidden, which still keeps the control's layout space.
            return Visibility.Hidden;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
