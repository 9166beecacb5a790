/*
 * User control for an alert that only loads its XAML markup and holds no logic or state of its
 * own.
 */
using System.Windows;
using System.Windows.Controls;

namespace TordeNia.Widget.MessagingWindow
{
    /// <summary>
    /// Interaction logic for PatientChangedAlertControl.xaml
    /// </summary>
    public partial class PatientChangedAlertControl : UserControl
    {
        public PatientChangedAlertControl()
        {
            InitializeComponent();
        }
    }
}
