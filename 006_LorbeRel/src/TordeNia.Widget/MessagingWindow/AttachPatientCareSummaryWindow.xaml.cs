/*
 * Shows a dialog that loads a patient care summary through the view model on a background task and
 * lets the user preview, accept or cancel it. If the load reports failure, the dialog closes
 * itself with a false result. OK copies the view model's filename into PatientCareSummaryFilename
 * and closes with a true result. Cancel signals the token source shared with the load and closes
 * with a false result. PatientId and InstanceId should be set before RetrievePatientCareSummary
 * runs, because the load reads them.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;

namespace TordeNia.Widget.MessagingWindow
{
    /// <summary>
    /// Interaction logic for AttachPatientCareSummaryWindow.xaml
    /// </summary>
    public partial class AttachPatientCareSummaryWindow : Window
    {
        private IAttachPatientCareSummaryWindowModel _viewModel;
        public string PatientId { get; set; }
        public Guid InstanceId { get; set; }

        public string PatientCareSummaryFilename { get; private set; }

        /// <summary>
        /// Created anew on each load and null until the first one, which is why cancel checks it
        /// before use.
        /// </summary>
        private System.Threading.CancellationTokenSource cancellationTokenSource;

        public AttachPatientCareSummaryWindow(IAttachPatientCareSummaryWindowModel viewModel)
        {
            InitializeComponent();
            _viewModel = viewModel;
            ((Common.ViewModels.ViewModelBase)_viewModel).SetWindow(this);
            DataContext = _viewModel;
        }

        public async void RetrievePatientCareSummary()
        {
            try
            { 
                cancellationTokenSource = new System.Threading.CancellationTokenSource();

                var ct = cancellationTokenSource.Token;
                await Task.Run(async () =>
                {

                    var loadResponse = await _viewModel.GetPatientCareSummary(PatientId, InstanceId);
                    // Checked after the await, so a load that ends after cancel does not touch a
                    // dialog that is already closed.
                    if (!ct.IsCancellationRequested)
                    {
                        // Window properties are set on the UI thread. A successful load leaves the
                        // window open for the user.
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            if (!loadResponse)
                            {
                                DialogResult = false;
                                this.Close();
                            }
                                
                        }));
                       
                    }
                }, cancellationTokenSource.Token);
            }     
            catch (Exception ex)
            {
                MessageDialogs.DialogHandler.DisplayErrorMessage("Load", "Error", ex.ToString(), "", "", Window.GetWindow(this));
            }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Copied here so callers can still read the filename after the dialog has closed.
                PatientCareSummaryFilename = _viewModel.PatientCareSummaryFilename;

                DialogResult = true;
                this.Close();
            }
            catch (Exception ex)
            {
                MessageDialogs.DialogHandler.DisplayErrorMessage("Save", "Error", ex.ToString(), "", "", Window.GetWindow(this));
            }
        }

        private void btnPreview_Click(object sender, RoutedEventArgs e)
        {
            Process fileViewer = null;
            {
                // Opens the file with the program the system associates with its type.
                fileViewer = Process.Start(_viewModel.PatientCareSummaryFilename);
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            if (cancellationTokenSource != null)
            {
                cancellationTokenSource.Cancel();
            }
            _viewModel.Cancelled = true;
            DialogResult = false;
            this.Close();
        }
    }
}
