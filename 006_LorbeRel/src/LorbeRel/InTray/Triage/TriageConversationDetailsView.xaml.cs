/*
 * Code-behind for the triage conversation details view that closes the flag popup by unchecking
 * TriageFlag when the app loses focus, the host window moves, or a mouse press lands outside both
 * the view and the popup. It also scrolls the conversation to its end whenever the item list
 * changes. The window hooks are attached on Loaded, because the host window can only be found once
 * the view is in the tree.
 */
namespace TordeNia.Widget.InTray.Triage
{
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Threading;

    /// <summary>
    /// Interaction logic for TriageConversationDetailsView.xaml
    /// </summary>
    public partial class TriageConversationDetailsView
    {
        public TriageConversationDetailsView()
        {
            this.InitializeComponent();
            this.Loaded += this.TriageConversationDetailsView_Loaded;
            // An application-wide event, so focus moving to another app closes the popup.
            App.Current.Deactivated += this.App_Deactivated;
        }

        private void App_Deactivated(object sender, System.EventArgs e)
        {
            this.TriageFlag.IsChecked = false;
        }

        private void TriageConversationDetailsView_Loaded(object sender, RoutedEventArgs e)
        {
            // Window hooks are skipped in the designer, where the view has no real host window.
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                Window window = Window.GetWindow(sender as UIElement);
                window.LocationChanged += this.Window_LocationChanged;
                window.PreviewMouseDown += this.Window_PreviewMouseDown;
            }

            ((INotifyCollectionChanged)this.TriageConversationDetailsItemsView.Items).CollectionChanged += this.TriageConversationDetailsView_CollectionChanged;
        }

        private void Window_LocationChanged(object sender, System.EventArgs e)
        {
            this.TriageFlag.IsChecked = false;
        }

        private void Window_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // A press on the view itself or inside the popup leaves the flag as it is. Any other
            // press in the window closes it.
            if (!this.Root.IsMouseOver && !this.PopupTriageFlag.IsMouseOver)
            {
                this.TriageFlag.IsChecked = false;
            }
        }

        private void TriageConversationDetailsView_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Runs on every change (add, remove or reset), so the newest item stays in view.
            this.TriageConversationDetailsViewScrollView.ScrollToEnd();
        }
    }
}
