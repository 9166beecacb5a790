/*
 * Code-behind for an image viewer window that pairs a scrollable, zoomable image with a rectangle
 * (HRect) sized to the visible region. The view model passed to the constructor becomes the
 * DataContext, and its image is loaded asynchronously once the window has loaded. Scroll changes
 * resize and move HRect in unzoomed canvas units, moving the mouse with the left button held
 * scrolls the view to that point, and toolbar events close, drag or open a link.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using TordeNia.Widget.Common;
using TordeNia.Widget.Common.Views;
using TordeNia.Widget.ViewModels.ImageViewer;

namespace TordeNia.Widget.Views.ImageViewer
{
    /// <summary>
    /// Interaction logic for ImageViewerWindow.xaml
    /// </summary>
    public partial class ImageViewerWindow : Window, IImageViewerWindow
    {
        public ImageViewerWindow(IImageViewerViewModel viewModel)
        {
            // DataContext is set before InitializeComponent so bindings created while the XAML
            // loads resolve against the view model.
            DataContext = viewModel;

            InitializeComponent();

            // Handlers are attached after InitializeComponent because the named toolbar field is
            // assigned there.
            toolbar.CloseButtonClicked       += Toolbar_CloseButtonClicked;
            toolbar.WindowDragged            += Toolbar_WindowDragged;
            toolbar.LinkButtonClicked        += Toolbar_LinkButtonClicked;

        }

        private void Toolbar_LinkButtonClicked(object sender, EventArgs e)
        {
            // Any exception from launching the link is caught and discarded, leaving the window
            // unaffected.
            try
            {
                var myProcess = Process.Start("https://link.example");
            }
            catch (Exception)
            {
            }
        }


        private void Toolbar_WindowDragged(object sender, EventArgs e)
        {
            DragMove();
        }

        private void Toolbar_CloseButtonClicked(object sender, EventArgs e)
        {
            Close();
        }

        private void SV_ScrollChanged(object sender, System.Windows.Controls.ScrollChangedEventArgs e)
        {
            Canv.SetValue(Canvas.WidthProperty, Imgsrc.RenderSize.Width);
            Canv.SetValue(Canvas.HeightProperty, Imgsrc.RenderSize.Height);

            // Viewport size and offsets are divided by the zoom, e.g. a 400-pixel viewport at zoom
            // 2 gives a 200-wide rectangle, and a horizontal offset of 300 puts it at left 150.
            HRect.SetValue(Rectangle.WidthProperty, SV.ViewportWidth / Zoom.Value);
            HRect.SetValue(Rectangle.HeightProperty, SV.ViewportHeight / Zoom.Value);
            HRect.SetValue(Canvas.LeftProperty, SV.ContentHorizontalOffset / Zoom.Value);
            HRect.SetValue(Canvas.TopProperty, SV.ContentVerticalOffset / Zoom.Value);
        }

        private void Image_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                Point clickedPoint = e.GetPosition(Canv);
                // The canvas point is scaled back up by the zoom and half the rectangle size
                // subtracted, e.g. X 250 at zoom 2 with a 200-wide rectangle scrolls to 500 − 100
                // = 400.
                SV.ScrollToHorizontalOffset((clickedPoint.X * Zoom.Value) - (HRect.ActualWidth / 2));
                SV.ScrollToVerticalOffset((clickedPoint.Y * Zoom.Value) - (HRect.ActualHeight / 2));
            }
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The cast relies on the constructor having set DataContext to the view model.
            IImageViewerViewModel viewModel =  (IImageViewerViewModel)DataContext;

            await viewModel.LoadImageAsync();
        }
    }
}
