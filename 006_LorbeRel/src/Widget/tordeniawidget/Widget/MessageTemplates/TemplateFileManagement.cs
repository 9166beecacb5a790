using Microsoft.Win32;
using TordeNia.Widget.DependencyInjection;
using TordeNia.Widget.GpBuddyAttachments;
using TordeNia.Widget.Logging;
using TordeNia.Widget.ViewModels.OutOfHours;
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
            saveFileDialog1.Filter = Tools_Strings2.String12436;

            bool? retval = saveFileDialog1.ShowDialog(thisWindow);
            if (retval == true)
            {
                string[] templateLines = new string[] { Tools_Strings2.String14082, Tools_Strings2.String14135 };
                File.WriteAllLines(saveFileDialog1.FileName, templateLines);
            }
            return;
        }
    }
}
