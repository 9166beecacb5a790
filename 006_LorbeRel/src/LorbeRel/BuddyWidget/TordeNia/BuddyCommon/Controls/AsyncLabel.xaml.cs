/*
 * Code-behind for a WPF user control that exposes Text, ProgressText and TextBlockStyle as
 * dependency properties so they can be set or bound from markup. InitializeComponent loads the
 * control's XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace TordeNia.Widget.BuddyCommon.Controls;

/// <summary>
///     Interaction logic for AsyncLabel.xaml
/// </summary>
public partial class AsyncLabel : UserControl
{
    /// <summary>
    /// All three properties are registered without metadata, so each defaults to null and no change
    /// callback runs here.
    /// </summary>
    public static readonly DependencyProperty TextProperty =
        DependencyProperty.Register("Text", typeof(string), typeof(AsyncLabel));

    public static readonly DependencyProperty ProgressTextProperty =
        DependencyProperty.Register("ProgressText", typeof(string), typeof(AsyncLabel));

    public static readonly DependencyProperty TextBlockStyleProperty =
        DependencyProperty.Register("TextBlockStyle", typeof(Style), typeof(AsyncLabel));

    public AsyncLabel()
    {
        InitializeComponent();
    }

    /// <summary>
    /// This is a CLR wrapper only. Bindings set the dependency property directly, so logic placed
    /// in this getter or setter would be skipped.
    /// </summary>
    public string Text
    {
        get => (string)GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }

    public string ProgressText
    {
        get => (string)GetValue(ProgressTextProperty);
        set => SetValue(ProgressTextProperty, value);
    }

    public Style TextBlockStyle
    {
        get => (Style)GetValue(TextBlockStyleProperty);
        set => SetValue(TextBlockStyleProperty, value);
    }
}
