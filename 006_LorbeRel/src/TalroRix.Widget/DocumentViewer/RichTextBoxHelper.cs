using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace TordeNia.Widget.DocumentViewer
{
    /// <summary>
    /// A RichTextBox that loads an RTF file whenever its File property changes, so binding a path
    /// is enough to show the document.
    /// </summary>
    public class RichTextBoxHelper : RichTextBox
    {
        #region File DependencyProperty
        /// <summary>
        /// The File DependencyProperty.  This enables animation, styling, binding, etc...
        /// </summary>
        public static DependencyProperty FileProperty = DependencyProperty.Register("File", typeof(String), typeof(RichTextBoxHelper),
            new FrameworkPropertyMetadata(new PropertyChangedCallback(OnFileChanged)));

        /// <summary>
        /// Gets or sets the current file; updating this will cause the file to be loaded.
        /// </summary>
        public string File
        {
            get { return (string)GetValue(FileProperty); }
            set { SetValue(FileProperty, value); }
        }



        /// <summary>
        /// Handles changes to the File DependencyProperty.
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        static void OnFileChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RichTextBoxHelper helper = d as RichTextBoxHelper;
            if (d == null)
                return;
            ReadFile(helper.File, helper.Document);
        }
        #endregion

        /// <summary>
        /// A null, empty or whitespace path leaves the document as it is.
        /// </summary>
        static void ReadFile(string inFilename, FlowDocument inFlowDocument)
        {
            string fileName = (inFilename as string) ?? "";
            if (!string.IsNullOrWhiteSpace(fileName))
            {
                // The range spans the whole document, so Load replaces the existing content rather
                // than inserting into it.
                TextRange range = new TextRange(inFlowDocument.ContentStart, inFlowDocument.ContentEnd);

                // FileShare.ReadWrite lets the file open while another process still has it open
                // for writing.
                System.IO.FileStream fStream = new System.IO.FileStream(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read, FileShare.ReadWrite);
                range.Load(fStream, System.Windows.DataFormats.Rtf);
                fStream.Close();
            }

    }
    }
}
