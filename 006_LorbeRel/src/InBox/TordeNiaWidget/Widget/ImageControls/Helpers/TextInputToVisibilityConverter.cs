/*
 * Combines two bound booleans into a Visibility for some element. The element is visible only when
 * the first value is true and the second is false, or when either input is not a bool.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using TordeNia.Widget.ImageControls;
using System.Windows.Data;

namespace TordeNia.Widget.MessageTemplates
{
    public class TextInputToVisibilityConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Always test MultiValueConverter inputs for non-null
            // (to avoid crash bugs for views in the designer)
            if (values[0] is bool && values[1] is bool)
            {
                // The first input is negated. So (true, false) gives Visible, (false, false) gives
                // Collapsed and (true, true) gives Collapsed.
                bool hasText = !(bool)values[0];
                bool hasFocus = (bool)values[1];
                if (hasFocus || hasText)
                    return Visibility.Collapsed;
            }
            // This line is also reached when an input is unset or of another type, so the element
            // defaults to visible.
            return Visibility.Visible;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

}
