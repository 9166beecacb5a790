/*
 * Closes the drop-down popup whenever the host window moves, by subscribing to the window's
 * LocationChanged once the control has loaded.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using TordeNia.Widget.Common;
using TordeNia.Widget.PatientSelection;

namespace TordeNia.Widget.PatientSelection
{
    /// <summary>
    ///     Interaction logic for PatientSelectionView.xaml
    /// </summary>
    public partial class PatientSelectionView : UserControl
    {
        public PatientSelectionView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Done in Loaded, not the constructor, because the host window can only be found once the
        /// control is in a window.
        /// </summary>
        private void Root_Loaded(object sender, RoutedEventArgs e)
            => Window.GetWindow((UIElement) sender).LocationChanged += Window_LocationChanged;

        private void Window_LocationChanged(object sender, EventArgs e) => DropDown.IsOpen = false;
    }
}
