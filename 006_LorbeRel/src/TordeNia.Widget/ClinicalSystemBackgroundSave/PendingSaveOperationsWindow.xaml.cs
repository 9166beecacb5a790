using System.Windows;

namespace TordeNia.Widget.ClinicalSystemBackgroundSave
{
    /// <summary>
    /// Shown while messages wait to be saved to the patient record; it closes when the queue is cleared.
    /// </summary>
    public partial class PendingSaveOperationsWindow : Window
    {
        public PendingSaveOperationsWindow(IClinicalSystemBackgroundWriter clinicalSystemBackgroundWriter)
        {
            InitializeComponent();
            clinicalSystemBackgroundWriter.QueueCleared += (s, e) => Dispatcher.Invoke(Close);
        }

        public bool MakeVeryTopMostWindow
        {
            get => Topmost;
            set => Topmost = value;
        }
    }
}
