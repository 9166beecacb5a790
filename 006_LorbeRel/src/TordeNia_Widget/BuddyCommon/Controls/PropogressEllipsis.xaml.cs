#nullable disable
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace TordeNia.Widget.BuddyCommon.Controls;

/// <summary>
/// Interaction logic for PropogressEllipsis.xaml
/// </summary>
public class PropgressEllipsis : UserControl, IComponentConnector
{
    private bool _contentLoaded;

    public PropgressEllipsis() => this.InitializeComponent();

    [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
    [DebuggerNonUserCode]
    public void InitializeComponent()
    {
        if (this._contentLoaded)
            return;
        this._contentLoaded = true;
        Uri resourceLocator = new Uri("BuddyCommon/Controls/PropogressEllipsis.xaml", UriKind.Relative);
        Application.LoadComponent(this, resourceLocator);
    }

    [DebuggerNonUserCode]
    [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    void IComponentConnector.Connect(int connectionId, object target)
    {
        this._contentLoaded = true;
    }
}
