/*
 * Loads the shared resource dictionary, then sets its ShellChromeBrush entry to a solid grey
 * chosen by the saved background setting.
 */
using System.Windows;

namespace TordeNia.Widget
{
    public partial class Shared : ResourceDictionary
    {
        public Shared()
        {
            InitializeComponent();

            InitializeColors();
        }

        private void InitializeColors()
        {
            // Only an exact "Light" gives the lighter grey; any other value gives the darker one.
            System.Windows.Media.Color bg = Properties.Settings.Default.BgColour == "Light"
                ? System.Windows.Media.Color.FromRgb(56, 60, 64)
                : System.Windows.Media.Color.FromRgb(44, 48, 52);

            this["ShellChromeBrush"] = new System.Windows.Media.SolidColorBrush(bg);
        }
    }
}
