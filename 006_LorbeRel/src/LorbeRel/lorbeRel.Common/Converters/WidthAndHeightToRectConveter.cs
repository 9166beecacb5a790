/*
 * Builds a Rect at the origin from two bound doubles, width then height, for one-way
 * multi-bindings.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace TordeNia.Widget.Common.Converters
{
    public class WidthAndHeightToRectConveter : IMultiValueConverter
    {
        public WidthAndHeightToRectConveter()
        {
        }

        /// <summary>
        /// Both values must be boxed doubles in this order. For example, 200 and 100 give Rect(0,
        /// 0, 200, 100).
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture) => new Rect(0, 0, (double)values[0], (double)values[1]);

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
