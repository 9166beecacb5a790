/*
 * Lists available installers and downloads one by id to a given file path.
 */
using System.Threading.Tasks;

namespace TordeNia.Widget.ApplicationUpdates
{
    public interface IApplicationRepository
    {
        Task<InstallerInfo[]> GetUpdateInfosAsync();
        Task DownloadPackageAsync(string installerId, string filePath);
    }
}
