using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using TordeNia.Widget.ViewModels.InTray;

namespace TordeNia.Widget.DataAccess.FileSystem
{
    /// <summary>
    /// Local file access for the widget, covering two separate caches: the webcontrol cache
    /// (ImageCache, GetFileInfo, CleanCacheAsync) and the attachment cache (AttachmentCacheFolder).
    /// Writes into either need the folder to exist first. CheckCacheDirectory and
    /// EnsureAttachmentCacheFolderExists are the members documented to create it.
    /// </summary>
    public interface IFileSystemRepository 
    {
        /// <summary>
        /// The absolute path of the webcontrol cache on this machine.
        /// </summary>
        string ImageCache { get; }

        /// <summary>
        /// Returns all files in the cache directory (which includes PDF and image files).
        /// </summary>
        /// <returns>A <see cref="List{FileInfo}"/> of all cached files.</returns>
        List<FileInfo> GetFileInfo();

        /// <summary>
        /// Saves the provided <paramref name="stream"/> as a file in the local cache on the user's Desktop.
        /// </summary>
        /// <param name="stream">The stream containing the PDF file to be saved.</param>
        /// <param name="filepath">The file path to save to.</param>
        /// <returns>A task containing no result.</returns>
        Task SaveFileAsync(Stream stream, string filepath);

        /// <summary>
        /// Copies the source file to the destination.
        /// </summary>
        /// <param name="source">The file to copy.</param>
        /// <param name="dest">The destination of the copy.</param>
        /// <param name="openInExplorer">Whether to open the copied file in Explorer.</param>
        void CopyToDownloads(string source, string dest, bool openInExplorer = false);


        /// <summary>
        /// Checks the status of the cache directory, will create it if it does not already exist.
        /// </summary>
        void CheckCacheDirectory();

        /// <summary>
        /// Deletes the provided file paths asynchronously, but waits for all to complete before returning.
        /// </summary>
        /// <param name="filePaths">The file paths to delete.</param>
        /// <returns>A task containing no result, which will complete when all file deletions finish.</returns>
        Task DeleteFilesAsync(IEnumerable<string> filePaths);

        /// <summary>
        /// Removes this users cached files from the directory numbered zero.
        /// </summary>
        /// <returns>A task containing no result, which will complete when all file deletions finish.</returns>
        Task CleanCacheAsync();

        /// <summary>
        /// Saves a file to the desktop
        /// </summary>
        void SaveFile(byte[] fileData, string fileName);

        /// <summary>
        /// The folder where downloaded attachments are cached.
        /// </summary>
        string AttachmentCacheFolder { get; }

        /// <summary>
        /// Creates the attachment cache folder if it does not exist.
        /// </summary>
        void EnsureAttachmentCacheFolderExists();

        /// <summary>
        /// Creates the attachment cache folder if it does not exist, and removes the attachments cached long ago.
        /// </summary>
        void ClearAttachmentCacheFolder();

        /// <summary>
        /// Saves a cached attachment in the Downloads folder under its own name, and shows it if <paramref name="opensImmediately"/>.
        /// </summary>
        void SaveCachedAttachmentAt(string cachedFilePath, GetMessageAttachmentRequest request, bool opensImmediately);

        /// <summary>
        /// Saves a downloaded file in the Downloads folder as <paramref name="fileName"/>, and shows it if <paramref name="opensImmediately"/>.
        /// </summary>
        Task RunFileActionAsync(string filePath, string fileName, bool opensImmediately);

        /// <summary>
        /// Asks the user for the files to attach.
        /// </summary>
        /// <returns>The files chosen, or null if the user cancelled.</returns>
        List<FileInfo> GetFile();
    }
}
