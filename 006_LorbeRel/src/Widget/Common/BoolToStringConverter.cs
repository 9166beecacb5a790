using System;
using System.Globalization;
using System.Windows.Data;

namespace TordeNia.Widget.Launcher
{
    public partial class BoolToStringConverter : IValueConverter
    {
        private const char ParamSeparator = ',';
        private const char PairSeparator = ':';

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var strValue = ((string)parameter ?? String.Empty);

            var dict = GetDictionaryFromParameter(strValue);

            bool? val = (bool?)value;

            return dict[val ?? false];
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => throw new NotSupportedException();
    }

    public partial class BooleanToStatusLightConverter : IValueConverter
    {

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => throw new NotSupportedException();
    }
}
