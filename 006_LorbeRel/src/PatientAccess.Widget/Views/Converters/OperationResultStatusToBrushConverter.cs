/*
 * Maps an OperationResultStatus to a solid brush for binding: blue while in progress, green on
 * success and red on error.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using TordeNia.Widget.Common;

namespace TordeNia.Widget.Views.Converters
{
    public class OperationResultStatusToBrushConverter : IValueConverter
    {
        private static readonly Dictionary<OperationResultStatus, Color> _colors
            = new Dictionary<OperationResultStatus, Color>
            {
                {OperationResultStatus.InProgress, Color.FromRgb(30, 144, 255)},
                {OperationResultStatus.Success, Color.FromRgb(79, 188, 23)},
                {OperationResultStatus.Error, Color.FromRgb(215, 12, 12)}
            };

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The unboxing cast needs a boxed OperationResultStatus, so null or another type
            // throws. Any status missing from the table returns null, which leaves no brush.
            if (!_colors.TryGetValue((OperationResultStatus) value, out Color color))
            {
                return null;
            }

            // A new brush is made on each call, so each binding gets its own instance.
            return new SolidColorBrush(color);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
