namespace TordeNia.Widget.ImageControls
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for download.xaml
    /// </summary>
    public partial class download : UserControl
    {
        public download()
        {
            // Builds the visual tree from download.xaml; without it the control stays empty.
            InitializeComponent();
        }
    }
}
