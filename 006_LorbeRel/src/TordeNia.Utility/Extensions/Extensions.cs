/*
 * Two small extension helpers: a null fallback for strings and a shortcut that sets a WPF
 * element's DataContext.
 */
using System.Windows;

namespace TordeNia.Utility.Extensions
{
    public static class StringExtensions
    {
        public static string DefaultTo(this string value, string defaultValue)
        {
            // Only null falls back; an empty string is returned as it is.
            return value ?? defaultValue;
        }
    }

    public static class ViewExtensions
    {
        /// <summary>
        /// Binds a view to its view model
        /// </summary>
        public static void Initialise(this FrameworkElement view, object viewModel)
        {
            view.DataContext = viewModel;
        }
    }
}
