/*
 * Code-behind for a XAML control with a nullable bool Value, stored as a dependency property so
 * that markup can bind it.
 */
using System.Windows;


namespace TordeNia.Widget.ImageControls {
    public partial class CheckResult {
        /// <summary>
        /// The default is null, so Value is neither true nor false until it is set.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(bool?), typeof(CheckResult), new PropertyMetadata(null));

        public CheckResult () {
            InitializeComponent();
        }

        public bool? Value {
            get {
                return (bool?) GetValue(ValueProperty);
            }
            set {
                SetValue(ValueProperty, value);
            }
        }
    }
}
