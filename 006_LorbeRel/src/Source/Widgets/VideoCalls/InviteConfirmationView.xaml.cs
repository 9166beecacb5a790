/*
 * Loads the markup, then sets the supplied view model as the data context for its bindings.
 */
using System.Windows.Controls;

namespace TordeNia.Widget.Video;

public partial class InviteConfirmationView : UserControl
{
    private IInviteConfirmationViewModel _viewModel;

    public InviteConfirmationView(IInviteConfirmationViewModel viewModel)
    {
        InitializeComponent();
        DataContext = _viewModel = viewModel;
    }
}
