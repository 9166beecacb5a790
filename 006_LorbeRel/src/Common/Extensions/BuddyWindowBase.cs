/*
 * Abstract WPF window base that applies a nullable scale factor to a root element supplied by each
 * derived window. Setting Scale rescales that root at once, and null resets it to no scaling. It
 * also offers a CloseCancelled event that callers raise explicitly.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace TordeNia.Widget.Common
{
    public abstract class BuddyWindowBase : Window
    {
        // Properties

        public abstract UIElement InnerContent { get; }
        public abstract FrameworkElement ContentRoot { get; }

        private double? _scale;
        public double? Scale
        {
            get => _scale;
            set
            {
                // The field is stored first because ApplyScale reads the Scale property.
                _scale = value;
                ApplyScale();
            }
        }

        // Constructor

        protected BuddyWindowBase()
        {

        }

        // Events

        public event EventHandler CloseCancelled;
        public void RaiseCloseCancelled()
        {
            CloseCancelled?.Invoke(this, EventArgs.Empty);
        }

        public void SetWindowTitle(string title)
        {
            Title = title;
        }

        // Helper Functions

        private void ApplyScale()
        {
            var root = this.ContentRoot;

            if (Scale != null)
            {
                double x = Scale.Value;
                double y = Scale.Value;
                // Both axes use the same factor, so 1.5 enlarges width and height by half, and
                // layout is remeasured around the new size.
                root.LayoutTransform = new ScaleTransform(x, y);
            }
            else
            {
                root.LayoutTransform = Transform.Identity;
            }
        }
    }
}
