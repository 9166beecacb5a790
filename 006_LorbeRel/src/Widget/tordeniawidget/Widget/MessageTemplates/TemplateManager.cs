/*
 * Asks the user where to save, then writes a fixed two-line HTML table as a sample template file.
 * If the dialog is cancelled, nothing is written.
 */
using Microsoft.Win32;
using System.IO;
using System.Windows;

namespace TordeNia.Widget.MessageTemplates
{
    public class TemplateManager
    {
        
        public TemplateManager()
        {

        }

        public static void DownLoadTemplateFile(Window thisWindow)
        {
            SaveFileDialog saveFileDialog1 = new SaveFileDialog();
            saveFileDialog1.Filter = "Template files (*.html)|*.html";

            // ShowDialog returns a nullable bool, and only an explicit true from confirming the
            // dialog leads to a write.
            bool? retval = saveFileDialog1.ShowDialog(thisWindow);
            if (retval == true)
            {
                string[] templateLines = new string[] { "<table>", "<tr><td>Appointment reminder</td><td>Dear [name], this is a reminder of your appointment.</td><td>Imported</td></tr></table>" };
                // WriteAllLines creates the chosen file or overwrites it if it already exists.
                File.WriteAllLines(saveFileDialog1.FileName, templateLines);
            }
            return;
        }
    }
}
