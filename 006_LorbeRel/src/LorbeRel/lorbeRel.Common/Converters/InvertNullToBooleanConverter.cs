/*
 * Turns a bound value into true when it is null and false otherwise, for one-way bindings only.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace TordeNia.Widget.Common.Converters
{
    public partial class InvertNullToBooleanConverter : IValueConverter
    {
        public InvertNullToBooleanConverter()
        {

        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any non-null object gives false, including an empty string or zero.
            return value == null;
        }

        /// <summary>
        /// Throws because a boolean cannot be turned back into the original object.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
