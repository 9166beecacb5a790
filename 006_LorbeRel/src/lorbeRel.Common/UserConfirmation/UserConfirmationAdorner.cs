/*
 * Draws a confirmation view over an element. It hosts one UserConfirmationView, with the view
 * model as its DataContext, as its only visual child. It sizes itself to the adorned element and
 * stretches the view across the arranged area.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace TordeNia.Widget.Common.UserConfirmation
{
    public class UserConfirmationAdorner : Adorner
    {
        private UIElement _view;

        public UserConfirmationAdorner(UIElement adornedElement, UserConfirmationViewModel viewModel)
            : base(adornedElement)
        {
            this._view = new UserConfirmationView() { DataContext = viewModel };

            // Registers the view as a visual child. Together with VisualChildrenCount and
            // GetVisualChild, this lets it render and receive input.
            AddVisualChild(_view);
        }

        protected override int VisualChildrenCount => 1;

        protected override Visual GetVisualChild(int index)
        {
            // Only index 0 exists.
            if (index != 0)
                throw new System.Exception();

            return _view;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            _view.Measure(constraint);
            // Reports the adorned element's size, not the view's, so the overlay covers the whole
            // element.
            Size desiredSize = AdornedElement.DesiredSize;
            return new Size(desiredSize.Width, desiredSize.Height);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            _view.Arrange(new Rect(0, 0, finalSize.Width, finalSize.Height));
            return _view.DesiredSize;
        }
    }
}
