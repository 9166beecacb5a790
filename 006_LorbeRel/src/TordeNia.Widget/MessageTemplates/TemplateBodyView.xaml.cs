/*
 * Code-behind for a template body editor that has a text box and a tag drop-down. When the control
 * loads, it subscribes to its host window's move, mouse-down and deactivation events, and each of
 * them closes the drop-down. The add-tags button opens the drop-down and scrolls the currently
 * selected tag into view. When a data context arrives, the control subscribes to the view model's
 * tag-insert event, which writes the chosen tag name into the body text at the caret.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TordeNia.Widget.MessageTemplates
{
    /// <summary>
    /// Interaction logic for TemplateBodyView.xaml.
    /// </summary>
    public partial class TemplateBodyView : UserControl
    {
        public TemplateBodyView()
        {
            this.InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            var window = Window.GetWindow((UIElement)sender);
            window.LocationChanged += this.Window_LocationChanged;
            window.PreviewMouseDown += this.Window_PreviewMouseDown;
            window.Deactivated += this.Window_Deactivated;
        }

        private void Window_LocationChanged(object sender, System.EventArgs e)
        {
            this.DropDown.IsOpen = false;
        }

        private void Window_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            this.DropDown.IsOpen = false;
        }

        private void Window_Deactivated(object sender, System.EventArgs e)
        {
            this.DropDown.IsOpen = false;
        }

        private void AddTagsButton_Click(object sender, RoutedEventArgs e)
        {
            this.TagListbox.ScrollIntoView(this.TagListbox.SelectedItem);
            this.DropDown.IsOpen = true;
        }

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.DataContext == null)
            {
                return;
            }

            // The data context must implement ITemplateDetailsViewModel, because any other
            // non-null object makes this cast throw.
            var viewModel = (ITemplateDetailsViewModel)this.DataContext;
            viewModel.InsertTagSelected += this.TemplateDetailsView_InsertTagSelected;
        }

        private void TemplateDetailsView_InsertTagSelected(object sender, InsertTagEventArgs e)
        {
            var idx = this.TemplateBodyTextbox.CaretIndex;
            this.TemplateBodyTextbox.Text = this.TemplateBodyTextbox.Text.Insert(idx, e.TagName);
            // Moves the caret to just past the inserted tag so that typing continues after it; for
            // example, caret 5 and a 6-character tag leave the caret at 11.
            this.TemplateBodyTextbox.CaretIndex = idx + e.TagName.Length;
        }
    }
}
