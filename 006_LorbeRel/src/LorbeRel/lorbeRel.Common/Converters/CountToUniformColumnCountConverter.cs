/*
 * Picks a column count of 6 when the bound integer is at most 5, and 5 otherwise.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace TordeNia.Widget.Common.Converters
{
    public class CountToUniformColumnCountConverter : IValueConverter
    {
        public CountToUniformColumnCountConverter()
        {
        }

        /// <summary>
        /// The value must be a boxed int or the cast throws. For example, 3 gives 6, 5 gives 6 and
        /// 7 gives 5.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => (int)value <= 5 ? 6 : 5;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
