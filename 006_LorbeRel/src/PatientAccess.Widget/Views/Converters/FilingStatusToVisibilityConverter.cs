/*
 * Turns a MessageFilingStatus into a Visibility for a UI element, with the converter parameter
 * naming the action the element belongs to. The parameter's text selects a lookup from filing
 * status to Visibility, and any status not found falls back to Collapsed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using TordeNia.Widget.Common.Data;

namespace TordeNia.Widget.Views.Converters
{
    public partial class FilingStatusToVisibilityConverter : IValueConverter
    {
        private const Visibility DefaultVisibility = Visibility.Collapsed;

        private static readonly Dictionary<string, Visibility> VisibilityLookup = new Dictionary<string, Visibility>
        {
            {"Unfiled", Visibility.Visible },
            {"Filing", Visibility.Visible},
            {"Filed", Visibility.Collapsed}
        };

        private static readonly Dictionary<string, MessageFilingStatus> StatusLookup = new Dictionary<string, MessageFilingStatus>
        {
            {"FileReply", MessageFilingStatus.Replying },
            {"ViewReply", MessageFilingStatus.Replied},
            {"ViewAttachment", MessageFilingStatus.Viewed},
            {"DownloadAttachment", MessageFilingStatus.Downloaded},
        };

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A value that isn't a MessageFilingStatus, including null, or a missing parameter
            // hides the element instead of throwing.
            if (!(value is MessageFilingStatus status) || parameter == null)
            {
                return DefaultVisibility;
            }

            return GetVisibilityLookup(parameter.ToString()).TryGetValue(status,
                out var visibility)
                ? visibility
                : DefaultVisibility;
        }

        /// <summary>
        /// Conversion is one-way only, so a two-way binding with this converter throws when the
        /// target changes.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
