/*
 * Modal confirmation dialog over a ProceedWindowViewModel, centred on the given owner window. The
 * confirm and cancel buttons close it, giving true or false as the result of ShowDialog.
 */
using System.Windows;
using TordeNia.Widget.BuddyCommon;

namespace TordeNia.Widget.MessagingWindow
{
    public partial class MessageProceedWindow : Window
    {
        private readonly ProceedWindowViewModel _viewModel;

        public MessageProceedWindow(ProceedWindowViewModel viewModel, Window owner)
        {
            _viewModel = viewModel;
            // DataContext is set before InitializeComponent so the XAML bindings resolve against
            // the view model as soon as they load.
            DataContext = viewModel;
            InitializeComponent();
            // CenterOwner positions relative to Owner, so Owner is assigned first.
            Owner = owner;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }

        private void btnConfirm_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
