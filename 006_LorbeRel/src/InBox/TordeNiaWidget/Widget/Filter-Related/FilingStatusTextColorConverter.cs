/*
 * Maps a message filing status to a text brush for WPF bindings: black for the unclassified status
 * and for raw value 126, green for everything else. The conversion only works one way.
 */
using TordeNia.Widget.Common.Data;
using System;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Controls;


namespace TordeNia.Widget.InTray
{
    public class FilingStatusTextColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The unboxing cast throws if the bound value is not a MessageFilingStatus.
            MessageFilingStatus filingStatus = (MessageFilingStatus)value;

            // Any other value, including numbers with no named status, falls through to the green
            // brush (RGB 0,153,0).
            if (filingStatus == MessageFilingStatus.NotClassified || (int)filingStatus == 126)
                return new SolidColorBrush(Colors.Black);
            else
                return new SolidColorBrush(Color.FromRgb(0, 153, 0));
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
