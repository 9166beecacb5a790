/*
 * Code-behind for the confirmation markup. It only loads the XAML, and its DataContext is set by
 * UserConfirmationAdorner.
 */
using TordeNia.Widget.MessagingWindow;
using System.Windows.Controls;

namespace TordeNia.Widget.Common.UserConfirmation
{
    /// <summary>
    /// Interaction logic for UserConfirmationView.xaml
    /// </summary>
    public partial class UserConfirmationView : UserControl
    {
        #region Public Constructors

        public UserConfirmationView()
        {
            InitializeComponent();
        }

        #endregion Public Constructors
    }
}
