/*
 * Manages local files for the widget: it creates cache folders, lets the user pick files, writes
 * or copies data to disk and into the user's Downloads folder, and deletes files. Copies to
 * Downloads get a free name from GetDestinationFileName, go through CopyFile and can then open
 * Explorer. Write, copy and folder-creation failures are logged and rethrown as
 * BuddyFileSystemException, while delete failures are only logged. Constructing the repository
 * starts a background pass that creates the local data, company, buddy and image cache folders.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Win32;
using TordeNia.Widget.BuddyCommon;
using TordeNia.Widget.Common.Extensions;
using TordeNia.Widget.Common.Logging;
using TordeNia.Widget.ViewModels.InTray;

namespace TordeNia.Widget.DataAccess.FileSystem
{
	/// <summary>
	/// Provides implementation for <see cref="IFileSystemRepository" />.
	/// </summary>
	public class FileSystemRepository : IFileSystemRepository
	{
		// GUID of Windows System folders: https://learn.microsoft.com/en-us/windows/win32/shell/knownfolderid
		private const string ShellFoldersRegistryPath = @"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Explorer\Shell Folders";
		private const string DownloadsFolderRegistryKey = @"{374DE290-123F-4565-9164-39C4925E467B}";
		private const string ExploreExecutableName = "explorer.exe";

		private readonly ISettingsProvider _settingsProvider;
		private readonly IDirectoryLocationProvider _directoryLocationProvider;
		private readonly IBuddyLogger _logger;
		private static readonly TimeSpan AttachmentCacheLifetime = TimeSpan.FromHours(1);

		/// <summary>
		/// Read once, when the object is built. Registry.GetValue returns the empty-string default
		/// if the value is missing and null if the key is missing, so this can be empty or null.
		/// </summary>
		public string DownloadsFolder { get; } = Registry.GetValue(ShellFoldersRegistryPath, DownloadsFolderRegistryKey, string.Empty)?.ToString();

		public FileSystemRepository(ISettingsProvider settingsProvider, IDirectoryLocationProvider directoryLocationProvider, IBuddyLoggerFactory loggerFactory)
		{
			_logger = loggerFactory.GetLoggerFor<FileSystemRepository>();
			_settingsProvider = settingsProvider;
			_directoryLocationProvider = directoryLocationProvider;
			// The task is not awaited. The constructor returns before the folders exist, and any
			// exception from CheckDirectory stays inside the returned task.
			var cleanCacheTask = CleanCacheAsync();
		}

		public string ImageCache => _directoryLocationProvider.ImageCache;

		/// <summary>
		/// The folder where downloaded attachments are cached: a sub-folder of the work folder, which is removed on quit.
		/// </summary>
		public string AttachmentCacheFolder => Path.Combine(_directoryLocationProvider.WorkFolder, "attachments");

		public List<FileInfo> GetFileInfo() => new DirectoryInfo(ImageCache).GetFiles().ToList();

		/// <summary>
		/// Asks the user for the files to attach; null if the user cancelled.
		/// </summary>
		public List<FileInfo> GetFile()
		{
			var dialog = new OpenFileDialog { Multiselect = true };
			// ShowDialog returns a nullable bool, and only true (OK) yields files. Closing the
			// dialog or cancelling gives null rather than an empty list.
			return dialog.ShowDialog() == true ? dialog.FileNames.Select(f => new FileInfo(f)).ToList() : null;
		}

		public void EnsureAttachmentCacheFolderExists()
		{
			CheckDirectory(AttachmentCacheFolder);
		}

		/// <summary>
		/// Creates the attachment cache folder if needed and deletes the attachments cached more than an hour ago.
		/// </summary>
		public void ClearAttachmentCacheFolder()
		{
			EnsureAttachmentCacheFolderExists();
			// Searches subfolders too, but only files are deleted and folders are kept. For
			// example, a file last written at 10:00 UTC is deleted at 11:30 but kept at 10:45.
			DeleteFiles(new DirectoryInfo(AttachmentCacheFolder).GetFiles("*", SearchOption.AllDirectories)
				.Where(file => file.LastWriteTimeUtc < DateTime.UtcNow - AttachmentCacheLifetime)
				.Select(file => file.FullName));
		}

		public void SaveCachedAttachmentAt(string cachedFilePath, GetMessageAttachmentRequest request, bool opensImmediately)
		{
			CopyToDownloads(cachedFilePath, request.AttachmentName, opensImmediately);
		}

		public Task RunFileActionAsync(string filePath, string fileName, bool opensImmediately)
		{
			return Task.Run(() => CopyToDownloads(filePath, fileName, opensImmediately));
		}
		
		/// <summary>
		/// Writes the contents of a byte array into a file.
		/// </summary>
		/// <exception cref="Exceptions.FileSystemException">If an exception occurs during writing.</exception>
		public void SaveFile(byte[] fileData, string filePath)
		{
			try
			{
				File.WriteAllBytes(filePath, fileData);
			}
			catch (Exception exception)
			{
				var message = "Failed to save file - " + filePath;
				_logger.Error(exception, message, "SaveFile");
				throw new BuddyFileSystemException(message, exception);
			}
		}

		public async Task SaveFileAsync(Stream stream, string filepath)
		{
			try
			{
				// FileMode.Create truncates an existing file. The last argument enables
				// asynchronous I/O for the awaited copy.
				using (var fileStream = new FileStream(filepath, FileMode.Create, FileAccess.Write, FileShare.None, 4096, true))
				{
					await stream.CopyToAsync(fileStream);
				}
			}
			catch (Exception exception)
			{
				var message = "Failed to save file - " + filepath;
				_logger.Error(exception, message, "SaveFileAsync");
				throw new BuddyFileSystemException(message, exception);
			}
		}
		
		/// <summary>
		/// Copies a file from a source path & filename to the downloads folder with the provided destination filename.
		/// </summary>
		/// <exception cref="Exceptions.FileSystemException">If an exception occurs during copying.</exception>
		public void CopyToDownloads(string source, string destinationFileName, bool openInExplorer = false)
		{
			// Path.GetFileName drops any folder part of the supplied name, so the copy always
			// lands directly in DownloadsFolder.
			var destination = GetDestinationFileName(DownloadsFolder, Path.GetFileName(destinationFileName));
			CopyFile(source, destination);
			if (!openInExplorer) return;

			var processInfo = new ProcessStartInfo();
			processInfo.FileName = ExploreExecutableName;
			processInfo.Arguments = DownloadsFolder;
			// Opens Explorer on the Downloads folder itself; the copied file is not selected.
			var process = Process.Start(processInfo);
		}

		/// <summary>
		/// Copies a file to an alternative location.
		/// </summary>
		/// <exception cref="Exceptions.FileSystemException">If an exception occurs during copying.</exception>
		private void CopyFile(string source, string destination)
		{
			try
			{
				// File.Copy without overwrite throws if the destination exists.
				// GetDestinationFileName picks a free name, but a file created after that check
				// still fails here.
				File.Copy(source, destination);
			}
			catch (Exception exception)
			{
				var message = string.Join(null, "Failed to save file. [Source: ", source, "] [Destination: ", destination, "]");
				_logger.Error(exception, message, "CopyFile");
				throw new BuddyFileSystemException(message, exception);
			}
		}

		private string GetDestinationFileName(string folderName, string fileName)
		{
			var destinationFile = new FileInfo(Path.Combine(folderName, fileName));
			// The suffix is built from the original base name, so suffixes do not pile up. For
			// example, if report.pdf and report (1).pdf exist, the loop returns report (2).pdf.
			for (int i = 1; destinationFile.Exists; i++)
			{
				destinationFile = new FileInfo(Path.Combine(folderName, $"{Path.GetFileNameWithoutExtension(fileName)} ({i}){destinationFile.Extension}"));
			}
			return destinationFile.FullName;
		}
		
		/// <summary>
		/// Deletes downloads asynchronously.
		/// </summary>
		public async Task DeleteFilesAsync(IEnumerable<string> filePaths)
		{
			await Task.Run(() => { DeleteFiles(filePaths); });
		}

		public async Task CleanCacheAsync()
		{
			await Task.Run(CheckCacheDirectory);
		}

		/// <summary>
		/// Deletes downloads.
		/// </summary>
		public void DeleteFiles(IEnumerable<string> filePaths)
		{
			foreach (var filePath in filePaths)
			{
				// Failures inside DeleteFile are swallowed, so one undeletable file does not stop
				// the rest of the sequence.
				DeleteFile(filePath);
			}
		}

		private void DeleteFile(string filePath)
		{
			try
			{
				// File.Delete does not throw for a file that is already gone, so repeated deletes
				// are harmless.
				File.Delete(filePath);
			}
			catch (Exception exception)
			{
				_logger.Error(exception, "Failed to delete file - " + filePath, "DeleteFile");
			}
		}

		public void CheckCacheDirectory()
		{
			var directoryPath = Path.Combine(_directoryLocationProvider.LocalDataFolder, _directoryLocationProvider.CompanyFolder);
			// Parent folders are created before the buddy and image cache folders, although
			// CreateDirectory would also create missing parents itself.
			CheckDirectory(directoryPath);
			CheckDirectory(Path.Combine(_directoryLocationProvider.LocalDataFolder, _directoryLocationProvider.CompanyFolder, _directoryLocationProvider.BuddyFolder));
			CheckDirectory(ImageCache);
		}

		public void CheckDirectory(string directoryPath)
		{
			try
			{
				// An existing folder is a no-op. Otherwise the folder is created, and any failure
				// from either call is wrapped and rethrown.
				if (Directory.Exists(directoryPath)) return;
				var cacheDirectory = Directory.CreateDirectory(directoryPath);
			}
			catch (Exception exception)
			{
				var message = "Failed to check cache directory - " + directoryPath;
				_logger.Error(exception, message, "CheckDirectory");
				throw new BuddyFileSystemException(message, exception);
			}
		}
	}
}
