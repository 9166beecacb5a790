/*
 * Code-behind for the additional-code view; it only loads its XAML-defined layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace TordeNia.Widget.MessageTemplates
{
    public partial class AdditionalCodeView : UserControl
    {
        
        public AdditionalCodeView()
        {
            InitializeComponent();
        }


  

    }
}
