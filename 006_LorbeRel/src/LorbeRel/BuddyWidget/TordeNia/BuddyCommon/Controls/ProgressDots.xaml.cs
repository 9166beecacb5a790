/*
 * Code-behind for a WPF user control whose only setting is a TextBlockStyle dependency property.
 * It is registered without metadata, so it defaults to null and can be bound from markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace TordeNia.Widget.BuddyCommon.Controls
{
    /// <summary>
    /// Interaction logic for ProgressDots.xaml
    /// </summary>
    public partial class ProgressDots : UserControl
    {
        public static readonly DependencyProperty TextBlockStyleProperty =
            DependencyProperty.Register("TextBlockStyle", typeof(Style), typeof(ProgressDots));

        public ProgressDots()
        {
            InitializeComponent();
        }

        public Style TextBlockStyle
        {
            get => (Style)GetValue(TextBlockStyleProperty);
            set => SetValue(TextBlockStyleProperty, value);
        }
    }
}
