using System.Windows.Controls;

namespace TordeNia.Widget.MessagingWindow;

/// <summary>
/// Interaction logic for PatientNotInConnectView.xaml.
/// </summary>
public partial class PatientNotInConnectView : UserControl
{
    public PatientNotInConnectView()
    {
        // Builds the XAML-defined tree; named elements are null until this runs.
        InitializeComponent();
    }
}
