using TordeNia.Widget.DataAccess.Messaging;
using TordeNia.Widget.Manager;
using System;
using System.Windows;
using TordeNia.Widget.talnoVikApi;
using TordeNia.Widget.MessagingWindow;
using TordeNia.Common;
using TordeNia.Common.Enums;
using System.Windows.Threading;

namespace TordeNia.Widget.MessagingWindow
{
    /// <summary>
    /// Interaction logic for ImproveWithAIWindow.xaml
    /// </summary>
    public partial class ImproveWithAIWindow : Window
    {
        private IImproveWithAIWindowModel _viewModel;

        /// <summary>
        /// Ctor.
        /// </summary>
        /// <param name="viewModel"></param>
        public ImproveWithAIWindow(IImproveWithAIWindowModel viewModel)
        {
            InitializeComponent();
            _viewModel = viewModel;

            DataContext = _viewModel;

            SizeChanged += ImproveWithAIWindow_SizeChanged;
        }

        /// <summary>
        /// Gets or sets the patient contact channel.
        /// </summary>
        public PatientContactChannel PatientContactChannel { get; set; }

        /// <summary>
        /// Gets or sets the source text.
        /// </summary>
        public string SourceText
        {
            set
            {
                // The channel is copied at this point, so set PatientContactChannel on this window
                // before SourceText. Each set of SourceText starts a new request.
                _viewModel.PatientContactChannel = PatientContactChannel;
                _viewModel.SourceText = value;
                _viewModel.InitAsync();    // kick off here as don't want constructor setting to start this async method
            }

            get
            {
                return _viewModel.SourceText;
            }
        }

        /// <summary>
        /// Gets the rewritten text.
        /// </summary>
        public string RewrittenText { get; set; }

        /// <summary>
        /// Size changed handler - centres the window over its owner.
        /// </summary>
        private void ImproveWithAIWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (Owner != null)
            {
                // This centres the window over its owner. For example, an owner 800 wide at Left
                // 100 and a window 400 wide give Left = 100 + (800 - 400) / 2 = 300.
                Left = Owner.Left + (Owner.ActualWidth - ActualWidth) / 2;
                Top = Owner.Top + (Owner.ActualHeight - ActualHeight) / 2;
            }
        }

        /// <summary>
        /// Click handler for save button to close window hiding.
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The result is copied out so the caller can read it after the window closes. On
                // cancel RewrittenText keeps its prior value.
                RewrittenText = _viewModel.RewrittenText;
                // Setting DialogResult throws if the window was not opened with ShowDialog. The
                // catch reports that instead of letting it escape the handler.
                DialogResult = true;
                Close();
            }
            catch (Exception ex)
            {
                TordeNia.Widget.Common.Logging.TelemetryReporter.SendReport("Widget", "MesasgingWindow", ex.ToString(), "", "ImproveWithAIWindow Close");
            }
        }

        /// <summary>
        /// Click handler for cancel button to close window without saving.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
