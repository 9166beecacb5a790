/*
 * Turns clicks on the close, link and default-location buttons into events on this control, and
 * turns a left-button press on the title or on lblBuddy into WindowDragged. Properties expose the
 * title text and the enabled state of each button, leaving the actual window handling to
 * subscribers.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TordeNia.Widget.Themes
{
    /// <summary>
    /// Interaction logic for TalnoVikDockingToolBar.xaml
    /// </summary>
    public partial class TalnoVikDockingToolBar : UserControl
    {

        public event EventHandler CloseButtonClicked;
        public event EventHandler LinkButtonClicked;
        public event EventHandler WindowDragged;
        public event EventHandler DefualtLocationClicked;

        public TalnoVikDockingToolBar()
        {
            InitializeComponent();
        }

        private void bntDefualtLocation_Click(object sender, RoutedEventArgs e)
        {
            // Each button handler passes the click's RoutedEventArgs on as the event data.
            DefualtLocationClicked?.Invoke(this, e);
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            CloseButtonClicked?.Invoke(this, e);
        }

        private void bntLink_Click(object sender, RoutedEventArgs e)
        {
            LinkButtonClicked?.Invoke(this, e);
        }


        private void lblTitle_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            OnWindowDragged(e);
        }

        private void OnWindowDragged(MouseButtonEventArgs e)
        {
            // Only the left button counts; right or middle presses are ignored, and the drag event
            // carries EventArgs.Empty rather than the mouse data.
            if (e.ChangedButton == MouseButton.Left)
            {
                WindowDragged?.Invoke(this, EventArgs.Empty);
            }
        }

        private void lblBuddy_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            OnWindowDragged(e);
        }

        public String WindowTitle
        {
            get
            {
                return lblTitle.Content.ToString();
            }
            set
            {
                lblTitle.Content = value;
            }
        }

        public Boolean CloseButtonEnabled
        {
            get { return btnClose.IsEnabled; }
            set
            {
                btnClose.IsEnabled = value;
            }
        }

        public Boolean DefaultLocationButtonEnabled
        {
            get { return bntDefualtLocation.IsEnabled; }
            set
            {
                bntDefualtLocation.IsEnabled = value;
            }
        }

        public Boolean LinkButtonEnabled
        {
            get { return bntLink.IsEnabled; }
            set
            {
                bntLink.IsEnabled = value;
            }
        }
        private Boolean _Enabled;
        public Boolean Enabled
        {
            // Returns the last value set through this property, not IsEnabled, so disabling the
            // control directly or through a disabled parent leaves Enabled unchanged; it reads
            // false until first set.
            get { return _Enabled; }
            set
            {
                _Enabled = value;
                // While false, WPF treats every child button as disabled too, whatever their own
                // enabled flags were set to.
                this.IsEnabled = value;
            }
        }
    }
}
