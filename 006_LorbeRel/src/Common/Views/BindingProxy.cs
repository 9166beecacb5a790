/*
 * Freezable with a single Data dependency property; being a Freezable, it can sit in resources and
 * still receive bindings, so other bindings can reach Data through the resource.
 */
namespace TordeNia.Widget.Common.Views
{
    using System.Windows;

    public class BindingProxy : Freezable
    {
        public static readonly DependencyProperty DataProperty =
            DependencyProperty.Register("Data", typeof(object), typeof(BindingProxy), new PropertyMetadata(null));

        /// <summary>
        /// Freezable calls this factory when it clones or freezes the instance.
        /// </summary>
        protected override Freezable CreateInstanceCore()
        {
            return new BindingProxy();
        }

        public object Data
        {
            get => GetValue(DataProperty);
            set => SetValue(DataProperty, value);
        }
    }
}
