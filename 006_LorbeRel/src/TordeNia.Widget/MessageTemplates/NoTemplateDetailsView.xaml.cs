/*
 * Code-behind for a user control that does nothing beyond loading its markup through
 * InitializeComponent.
 */
namespace TordeNia.Widget.MessageTemplates
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for NoTemplateDetailsView.xaml
    /// </summary>
    public partial class NoTemplateDetailsView : UserControl
    {
        public NoTemplateDetailsView()
        {
            this.InitializeComponent();
        }
    }
}
