/*
 * Code-behind for a selector with three toggle buttons that behave as a single-choice group. It
 * also has three expanders, and each one hides or restores a matching grid row. The handlers are
 * not subscribed in this code.
 */
using System;
using System.Windows;
using System.Windows.Controls;


namespace TordeNia.Widget.InTray.Controls
{
    /// <summary>
    /// Interaction logic for ConversationListSelector.xaml
    /// </summary>
    public partial class ConversationListSelector : UserControl
    {
        public ConversationListSelector()
        {
            this.InitializeComponent();
        }
  
        /// <summary>
        /// All three toggles are cleared first, and then only the sender is re-checked. At most one
        /// stays checked, and clicking the already-checked button leaves it checked. A sender that
        /// matches none of the three leaves all of them unchecked.
        /// </summary>
        private void ManageToggles( Object sender, RoutedEventArgs e)
        {
            btnAllReplies.IsChecked = false;
            btnCurrentPatient.IsChecked = false;
            btnMyReplies.IsChecked = false;
            
            {
                if (sender == btnAllReplies)
                {
                    btnAllReplies.IsChecked = true;
                }
                else if (sender == btnCurrentPatient)
                {
                    btnCurrentPatient.IsChecked = true;
                }
                else if (sender == btnMyReplies)
                {
                    btnMyReplies.IsChecked = true;
                }
            }

        }

        private void currentPatientRepliesExpander_Collapsed(Object sender, RoutedEventArgs e)
        {
            // A zero row height hides the row so the remaining rows take its space. The Expanded
            // handler undoes this.
            currentPatientPanel.Height = new GridLength(0);
        }
        private void currentPatientRepliesExpander_Expanded(Object sender, RoutedEventArgs e)
        {
            // For Auto sizing the numeric value is ignored, and the row sizes to its content.
            currentPatientPanel.Height = new GridLength(1, GridUnitType.Auto);
        }

        private void allRepliesExpander_Collapsed(Object sender, RoutedEventArgs e)
        {
            // Uses the same collapse and restore pattern as the current-patient row, applied to
            // the all-replies row.
            allRepliesPanel.Height = new GridLength(0);
        }
        private void allRepliesExpander_Expanded(Object sender, RoutedEventArgs e)
        {
            allRepliesPanel.Height = new GridLength(1, GridUnitType.Auto);
        }
        private void myRepliesExpander_Collapsed(Object sender, RoutedEventArgs e)
        {
            // Uses the same pattern for the my-replies row.
            myRepliesPanel.Height = new GridLength(0);
        }
        private void myRepliesExpander_Expanded(Object sender, RoutedEventArgs e)
        {
            myRepliesPanel.Height = new GridLength(1, GridUnitType.Auto);
        }
    }
}
