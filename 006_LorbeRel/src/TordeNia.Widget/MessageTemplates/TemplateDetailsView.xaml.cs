/*
 * Code-behind for the template details view, which reacts to view model events rather than to
 * events from its own controls. For each non-null data context, it subscribes to the
 * additional-code view model's code changes, to the template-selection-changing event and to
 * property changes. A code change that carries a non-null code moves focus to the additional-code
 * control. A new template selection or a sent message scrolls the view back to the top.
 */
namespace TordeNia.Widget.MessageTemplates
{
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using TordeNia.DataAccess.ReferenceData;

    /// <summary>
    /// Interaction logic for TemplateDetailsView.xaml.
    /// </summary>
    public partial class TemplateDetailsView : UserControl
    {
        public TemplateDetailsView()
        {
            this.InitializeComponent();
        }

        private void AdditionalCodeViewModel_CodeChanged(object sender, CodedTerm e)
        {
            if (e is not null)
            {
                if (e.Code is not null)
                {
                    this.additionalCodeControl.Focus();
                }
            }
        }

        // Hook up the AdditionalCodeView to this View's AdditionalCodeViewModel
        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.DataContext == null)
            {
                return;
            }

            // The cast requires ITemplateDetailsViewModel, and a null context has already returned
            // above.
            var viewModel = (ITemplateDetailsViewModel)this.DataContext;
            viewModel.AdditionalCodeViewModel.CodeChanged += this.AdditionalCodeViewModel_CodeChanged;
            viewModel.TemplateSelectionChanging += this.TemplateDetailsViewModel_TemplateSelectionChanging;
            viewModel.PropertyChanged += this.TemplateDetailsViewModel_PropertyChanged;
        }

        private void TemplateDetailsViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "MessageSent")
            {
                this.scrollViewer.ScrollToTop();
            }
        }

        private void TemplateDetailsViewModel_TemplateSelectionChanging(object sender, System.EventArgs e)
        {
            this.scrollViewer.ScrollToTop();
        }
    }
}
