using TordeNia.Widget.Common;
using System.Windows.Forms;

namespace TordeNia.Widget.Common
{
    public class ScaleProvider : IScaleProvider
    {
        // Properties

        private ISettingsProvider _settingsProvider;

        // Constructor

        public ScaleProvider(ISettingsProvider settingsProvider)
        {
            _settingsProvider = settingsProvider;
        }

        // Public Methods

        public double? GetScale(Screen screen)
        {
            if (screen.Bounds.Width <= _settingsProvider.Resolution.Width ||
                screen.Bounds.Height <= _settingsProvider.Resolution.Height)
            {
                return _settingsProvider.Scale;
            }

            return null;
        }
    }
}
