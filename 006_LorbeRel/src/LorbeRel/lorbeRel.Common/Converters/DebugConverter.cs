/*
 * Passes bound values through unchanged in both directions.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace TordeNia.Widget.Common.Converters
{
    public class DebugConverter : IValueConverter
    {
        public DebugConverter()
        {

        }

        /// <summary>
        /// Ignores targetType, parameter and culture, so the binding behaves as it would without a
        /// converter.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
