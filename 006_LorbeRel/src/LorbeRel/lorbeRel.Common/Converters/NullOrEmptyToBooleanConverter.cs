/*
 * Maps a bound string to true when it is null or empty, for one-way bindings.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace TordeNia.Widget.Common.Converters
{
    public class NullOrEmptyToBooleanConverter : IValueConverter
    {
        public NullOrEmptyToBooleanConverter()
        {
        }

        /// <summary>
        /// Null passes the cast and gives true, "" gives true and "a" gives false. A non-string
        /// value throws InvalidCastException.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => String.IsNullOrEmpty((string)value);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
