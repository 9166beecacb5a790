/*
 * Two one-way WPF value converters. BoolToStringConverter picks text from a ConverterParameter
 * written as pairs such as "True:On, False:Off". BooleanToStatusLightConverter maps a bool to a
 * StatusLight status. Both throw on ConvertBack.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace TordeNia.Widget.Launcher
{
    public partial class BoolToStringConverter : IValueConverter
    {
        private const char ParamSeparator = ',';
        private const char PairSeparator = ':';

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null parameter becomes "", which splits into one empty pair, so bool.Parse("")
            // throws FormatException.
            var strValue = ((string)parameter ?? String.Empty);

            var dict = GetDictionaryFromParameter(strValue);

            bool? val = (bool?)value;

            // A null value counts as false. A value with no matching pair, such as false with
            // "True:On", throws KeyNotFoundException.
            return dict[val ?? false];
        }

        /// <summary>
        /// "True:On, False:Off" becomes {true:"On", false:"Off"} after trimming. A repeated key
        /// throws ArgumentException, and "True:a:b" keeps only "a".
        /// </summary>
        private static Dictionary<bool, string> GetDictionaryFromParameter(string parameter)
            => parameter.Split(ParamSeparator)
                .Select(pair => pair.Split(PairSeparator))
                .ToDictionary(pair => bool.Parse(pair[0].Trim()), pair => pair[1].Trim());

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => throw new NotSupportedException();
    }

    public partial class BooleanToStatusLightConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => (bool?)value == true ? StatusLight.Status.Good : StatusLight.Status.Bad;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => throw new NotSupportedException();
    }
}
