/*
 * Code-behind for a XAML control that exposes a nullable ClinicalSystemConsent Value, stored as a
 * dependency property so that markup can bind it.
 */
using System.Windows;


namespace TordeNia.Widget.ImageControls {
    public partial class SMSConsentStatus {
        /// <summary>
        /// Registered with a null default, so Value reads null until it is set or bound.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(TordeNia.Common.ClinicalSystemConsent?), typeof(SMSConsentStatus), new PropertyMetadata(null));

        public SMSConsentStatus () {
            InitializeComponent();
        }

        public TordeNia.Common.ClinicalSystemConsent? Value {
            get {
                // Unboxing the null default works because the registered type is nullable.
                return (TordeNia.Common.ClinicalSystemConsent?) GetValue(ValueProperty);
            }
            set {
                SetValue(ValueProperty, value);
            }
        }
    }
}
