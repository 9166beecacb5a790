/*
 * Overlays a WaitView that shows a message on top of another element. The view is the adorner's
 * only visual child: it is measured against the given constraint and then centered over the
 * adorned element's rendered size.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace TordeNia.Widget.Common
{
    public class WaitAdorner : Adorner
    {
        private readonly UIElement _waitView;

        public WaitAdorner(UIElement adornedElement, string message) : base(adornedElement)
        {
            _waitView = new WaitView(message);
        }

        /// <summary>
        /// The adorner hosts exactly one visual, so index 0 is the only valid index.
        /// </summary>
        protected override int VisualChildrenCount => 1;

        protected override Visual GetVisualChild(int index)
        {
            if (index != 0)
            {
                throw new System.ArgumentOutOfRangeException(nameof(index));
            }

            return _waitView;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            _waitView.Measure(constraint);
            return _waitView.DesiredSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            var adornedControlSize = ((UIElement)AdornedElement).RenderSize;
            // Centers the view. For example, a 200-wide element with a 100-wide final size gives
            // an offset of 50. A view wider than the element gets a negative offset.
            var horizontalOffset = (adornedControlSize.Width - finalSize.Width) / 2.0;
            var verticalOffset = (adornedControlSize.Height - finalSize.Height) / 2.0;

            _waitView.Arrange(new Rect(horizontalOffset, verticalOffset, finalSize.Width, finalSize.Height));
            return _waitView.RenderSize;
        }
    }
}
