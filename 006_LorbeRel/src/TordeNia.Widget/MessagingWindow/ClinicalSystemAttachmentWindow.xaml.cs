/*
 * Code-behind of a WPF dialog: the caller sets the file count, selector, patient id and name
 * before showing it, Window_Loaded hands them to the view model and starts its load, each
 * attachment click toggles that item's selection, and Attach reads the selected paths into
 * FilesToAttach_FullPath before setting DialogResult to true.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace TordeNia.Widget.MessagingWindow
{
    /// <summary>
    /// Lists the documents in the clinical system's record of the patient and lets the user pick those to attach.
    /// </summary>
    public partial class ClinicalSystemAttachmentWindow : Window
    {
        private readonly IClinicalSystemAttachmentWindowModel _viewModel;

        public ClinicalSystemAttachmentWindow(IClinicalSystemAttachmentWindowModel viewModel)
        {
            InitializeComponent();
            _viewModel = viewModel;
            DataContext = _viewModel;
            // Starts empty, so a cancelled dialog leaves callers an empty list, not null.
            FilesToAttach_FullPath = new List<string>();
        }

        public int CurrentFileCount { get; set; }

        public IAttachmentSelector AttachmentSelector { get; set; }

        public string PatientClinicalSystemId { get; set; }

        public string PatientName { get; set; }

        public List<string> FilesToAttach_FullPath { get; private set; }

        public void SetTextBoxToInitialFolder()
        {
            _viewModel.SearchText = string.Empty;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ((Common.ViewModels.ViewModelBase)_viewModel).OwningWindow = this;
            // Uses the selector's instance id when there is a selector, otherwise a new Guid;
            // btnAttach_Click passes the same id to GetSelectedAttachments.
            _viewModel.InstanceId = AttachmentSelector?.InstanceId ?? Guid.NewGuid();
            _viewModel.ExistingAttachmentCount = CurrentFileCount;
            // The returned task is not awaited, so Window_Loaded returns before the documents are
            // listed.
            _viewModel.InitialiseAsync(PatientName, PatientClinicalSystemId);
        }

        private void Attachment_Click(object sender, RoutedEventArgs e)
        {
            // Clicks on anything whose DataContext is not a ClinicalSystemAttachment do nothing.
            if (((FrameworkElement)sender).DataContext is ClinicalSystemAttachment attachment)
            {
                _viewModel.ToggleAttachmentSelection(attachment);
            }
        }

        private void btnAttach_Click(object sender, RoutedEventArgs e)
        {
            FilesToAttach_FullPath = _viewModel.GetSelectedAttachments(_viewModel.InstanceId);
            DialogResult = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // FilesToAttach_FullPath keeps its earlier value here.
            DialogResult = false;
        }
    }
}
