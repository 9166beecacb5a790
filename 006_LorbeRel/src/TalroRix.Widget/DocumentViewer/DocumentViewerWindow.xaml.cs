/*
 * Code-behind for the document viewer window, which takes an IDocumentViewerViewModel as its
 * DataContext and switches the buttons to a single Close button after load when the view model is
 * preview-only. It handles dragging the window by its title, minimise, maximise and close. It
 * keeps the rectangle HRect on the canvas Canv in step with the PageScrollViewer viewport, scaled
 * by the view model's ZoomValue, and a left-button drag over the canvas scrolls the viewer. OK
 * closes the window with a true DialogResult.
 */
using TordeNia.Widget.Common;
using TordeNia.Widget.Common.Views;
using TordeNia.Widget.ViewModels.DocumentViewer;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Point = System.Windows.Point;

namespace TordeNia.Widget.DocumentViewer
{
    /// <summary>
    /// Interaction logic for DocumentViewerWindow.xaml
    /// </summary>
    public partial class DocumentViewerWindow : BuddyWindowBase, IBuddyCustomWindow
    {
        private IDocumentViewerViewModel _viewModel;

        public DocumentViewerWindow(IDocumentViewerViewModel viewModel)
        {
            InitializeComponent();

            _viewModel = viewModel;
            // The view model is both kept in a field and set as DataContext, so the XAML bindings
            // and the code below read the same object.
            DataContext = _viewModel;

            // The button changes wait for Loaded so that btnOK and btnCancel already exist and
            // IsPreviewOnly has been read from the view model.
            Loaded += DocumentViewerWindow_Loaded;
        }

        private void DocumentViewerWindow_Loaded(object sender, RoutedEventArgs e)
        {
            if (_viewModel.IsPreviewOnly)
            {
                btnOK.Visibility = Visibility.Hidden;
                btnCancel.Content = "Close";
            }
        }

        public override UIElement InnerContent
        {
            get
            {
                return null;
            }
        }

        public override FrameworkElement ContentRoot
        {
            get
            {
                return Root;
            }
        }

        private void Title_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only the left button starts a drag, because DragMove needs the left button held
            // down.
            if (e.ChangedButton == MouseButton.Left )
            {
                DragMove();
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void MaximiseButton_Click(object sender, RoutedEventArgs e)
        {
            // Any state other than Maximized, including Minimized, goes to Maximized, and
            // Maximized goes back to Normal.
            WindowState = WindowState != WindowState.Maximized ?
                WindowState.Maximized : WindowState.Normal;
        }

        private void MinimiseButton_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void SV_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            var ratio = (DataContext as DocumentViewerViewModel).ZoomValue;
            Canv.Width = PageImage.ActualWidth;
            Canv.Height = PageImage.ActualHeight;
            // The viewport size is divided by the zoom, so at ratio 2 a 400-unit-wide viewport
            // gives a 200-unit-wide rectangle.
            HRect.Width = PageScrollViewer.ActualWidth / ratio;
            HRect.Height = PageScrollViewer.ActualHeight / ratio;
            // The scroll offsets are divided by the zoom in the same way, so at ratio 2 a
            // horizontal offset of 300 puts the rectangle at left 150.
            Canvas.SetLeft(HRect, PageScrollViewer.HorizontalOffset / ratio);
            Canvas.SetTop(HRect, PageScrollViewer.VerticalOffset / ratio);
        }

        private void Image_MouseMove(object sender, MouseEventArgs e)
        {
            var ratio = (DataContext as DocumentViewerViewModel).ZoomValue;
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                var p = e.GetPosition(Canv);
                // This reverses the mapping in SV_ScrollChanged: at ratio 2 with the pointer at X
                // 100 and an HRect width of 200, the horizontal offset becomes 200 − 100 = 100.
                PageScrollViewer.ScrollToHorizontalOffset((p.X * ratio) - (HRect.ActualWidth / 2));
                PageScrollViewer.ScrollToVerticalOffset((p.Y * ratio) - (HRect.ActualHeight / 2));
            }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            CloseDialog();
        }

        private void CloseDialog()
        {
            // Setting DialogResult is only allowed when the window was opened with ShowDialog, and
            // the caller of ShowDialog gets true back.
            DialogResult = true;
            Close();
        }
    }
}
