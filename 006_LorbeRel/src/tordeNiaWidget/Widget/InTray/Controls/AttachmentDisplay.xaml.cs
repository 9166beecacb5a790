using System.Windows;
using System.Windows.Controls;

namespace TordeNia.Widget.InTray.Controls
{
    /// <summary>
    /// Interaction logic for AttachmentDisplay 
    /// </summary>
    public partial class AttachmentDisplay : UserControl
    {
        private int _AttachmentSize = 0;
        public AttachmentDisplay()
        {
            this.InitializeComponent();
        }
        public string AttachmentName { get; set; }
        public string AttachmentSizeDisplay { get; set; }
        public int AttachmentSize
        {
            get
            {
                return _AttachmentSize;
            }
            set
            {
                _AttachmentSize = value;
                AttachmentSizeDisplay = ConvertAttachmentSizeForDisplay(value);
            }
        }
    }
}
