/*
 * Code-behind for an attachment control that keeps a readable size string in step with the size in
 * bytes.
 */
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
                // Every size assignment recomputes the display text, so any value set on
                // AttachmentSizeDisplay directly is replaced by the next size assignment.
                AttachmentSizeDisplay = ConvertAttachmentSizeForDisplay(value);
            }
        }

        private static string ConvertAttachmentSizeForDisplay(int size)
        {
            // Integer division truncates: 1023 gives "1023 B", 1536 gives "1 KB" and 5,500,000
            // gives "5 MB". Negative sizes land in the bytes branch.
            return size < 1024 ? $"{size} B" : size < 1024 * 1024 ? $"{size / 1024} KB" : $"{size / (1024 * 1024)} MB";
        }
    }
}
