using TordeNia.Widget.BuddyCommon;
using System;
using System.Windows;
using System.Threading.Tasks;
using TordeNia.Widget.BuddyCommon.Forms;
using System.Windows.Interop;
using TordeNia.Widget.ViewModels.PatientFinder;
using TordeNia.Widget.ViewModels.InTray;
using TordeNia.DataAccess.Video;

namespace TordeNia.Widget.Toolbar
{
    /// <summary>
    /// The interface that allows opening and closing the tool window
    /// </summary>
    public interface IBuddyToolManager
    {
        /// <summary>
        /// Opens the tool
        /// </summary>
        /// <param name="parameters">The parameters supplied to the tool</param>
        /// <returns></returns>
        Task OpenAsync(object parameters);

        /// <summary>
        /// Closes the tool
        /// </summary>
        /// <returns>True if the attempt to close succeeded, false otherwise</returns>
        Task<bool> TryCloseAsync();

        /// <summary>
        /// Occurs when the tool has closed.
        /// </summary>
        event EventHandler Closed;

        /// <summary>
        /// Gets whether the tool window is open or not.
        /// </summary>
        bool IsOpen { get; }
    }
}
