/*
 * Code-behind for a custom-chrome image viewer window whose view model supplies ZoomValue. The
 * title bar drags the window, and buttons close, minimise or toggle maximise. When the scroll
 * viewer SV scrolls, the canvas takes the image's rendered size, and HRect marks the visible
 * region in unzoomed units. Dragging with the left button on the canvas scrolls SV to follow the
 * pointer.
 */
using TordeNia.Widget.Common;
using TordeNia.Widget.Common.Views;
using TordeNia.Widget.ViewModels.ImageViewer;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TordeNia.Widget.ImageViewer
{
    public partial class ImageViewerWindow : BuddyWindowBase, IBuddyCustomWindow
    {
        public ImageViewerWindow(IImageViewerViewModel viewModel)
        {
            InitializeComponent();

            DataContext = viewModel;
        }


        public override UIElement InnerContent { get => null; }
        public override FrameworkElement ContentRoot => Root;

        private void Title_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws unless the left button is down, so other buttons are ignored.
            if (e.ChangedButton == MouseButton.Left)
            {
                this.DragMove();
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void MaximiseButton_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = this.WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
        }

        private void MinimiseButton_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private void SV_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // DataContext must be an IImageViewerViewModel, or this dereferences null.
            var scale = (DataContext as IImageViewerViewModel).ZoomValue;

            Canv.Width = Imgsrc.RenderSize.Width;
            Canv.Height = Imgsrc.RenderSize.Height;

            // The sizes and offsets are divided by zoom to map into canvas units. For example,
            // with SV 400 wide, zoom 2 and horizontal offset 300, HRect is 200 wide at left 150.
            HRect.Width = SV.ActualWidth / scale;
            HRect.Height = SV.ActualHeight / scale;
            HRect.SetValue(Canvas.LeftProperty, SV.HorizontalOffset / scale);
            HRect.SetValue(Canvas.TopProperty, SV.VerticalOffset / scale);
        }

        private void Image_MouseMove(object sender, MouseEventArgs e)
        {
            var scale = (DataContext as IImageViewerViewModel).ZoomValue;
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                var mpos = e.GetPosition(Canv);
                // This turns canvas units back into scroll units. For example, with the pointer at
                // X 150, zoom 2 and HRect 200 wide, the offset becomes 150*2 - 100 = 200.
                SV.ScrollToHorizontalOffset(mpos.X * scale - HRect.ActualWidth / 2);
                SV.ScrollToVerticalOffset(mpos.Y * scale - HRect.ActualHeight / 2);
            }
        }

    }
}
