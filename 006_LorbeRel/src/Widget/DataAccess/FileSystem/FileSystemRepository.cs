using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Win32;
using TordeNia.Widget.BuddyCommon;
using TordeNia.Widget.Common.Extensions;
using TordeNia.Widget.Common.Logging;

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

		public string DownloadsFolder { get; } = Registry.GetValue(ShellFoldersRegistryPath, DownloadsFolderRegistryKey, string.Empty)?.ToString();

		public FileSystemRepository(ISettingsProvider settingsProvider, IDirectoryLocationProvider directoryLocationProvider, IBuddyLoggerFactory loggerFactory)
		{
			_logger = loggerFactory.GetLoggerFor<FileSystemRepository>();
			_settingsProvider = settingsProvider;
			_directoryLocationProvider = directoryLocationProvider;
			var cleanCacheTask = CleanCacheAsync();
		}

		public string ImageCache => _directoryLocationProvider.ImageCache;
		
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
				_logger.LogError(exception, message, "SaveFile");
				throw new Exceptions.FileSystemException(message, exception);
			}
		}

		public async Task SaveFileAsync(Stream stream, string filepath)
		{
			try
			{
				using (var fileStream = new FileStream(filepath, FileMode.Create, FileAccess.Write, FileShare.None, 4096, true))
				{
					await stream.CopyToAsync(fileStream);
				}
			}
			catch (Exception exception)
			{
				var message = "Failed to save file - " + filepath;
				_logger.LogError(exception, message, "SaveFileAsync");
				throw new Exceptions.FileSystemException(message, exception);
			}
		}
		
		/// <summary>
		/// Copies a file from a source path & filename to the downloads folder with the provided destination filename.
		/// </summary>
		/// <exception cref="Exceptions.FileSystemException">If an exception occurs during copying.</exception>
		public void CopyToDownloads(string source, string destinationFileName, bool openInExplorer = false)
		{
			var destination = GetDestinationFileName(DownloadsFolder, destinationFileName);
			CopyFile(source, destination);
			if (!openInExplorer) return;

			var processInfo = new ProcessStartInfo();
			processInfo.FileName = ExploreExecutableName;
			processInfo.Arguments = DownloadsFolder;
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
				File.Copy(source, destination);
			}
			catch (Exception exception)
			{
				var message = string.Join(null, "Failed to save file. [Source: ", source, "] [Destination: ", destination, "]");
				_logger.LogError(exception, message, "CopyFile");
				throw new Exceptions.FileSystemException(message, exception);
			}
		}

		private string GetDestinationFileName(string folderName, string fileName)
		{
			var destinationFile = new FileInfo(Path.Combine(folderName, fileName));
			for (int i = 1; destinationFile.Exists; i++)
			{
				destinationFile = new FileInfo(Path.Combine(folderName, $"{fileName.RemoveExtension()} ({i}){destinationFile.Extension}"));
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
				DeleteFile(filePath);
			}
		}

		private void DeleteFile(string filePath)
		{
			try
			{
				File.Delete(filePath);
			}
			catch (Exception exception)
			{
				_logger.LogError(exception, "Failed to delete file - " + filePath, "DeleteFile");
			}
		}

		public void CheckCacheDirectory()
		{
			var directoryPath = Path.Combine(_directoryLocationProvider.ApplicationDataDirectory, _directoryLocationProvider.ApplicationFolderName);
			CheckDirectory(directoryPath);
			CheckDirectory(Path.Combine(_directoryLocationProvider.ApplicationDataDirectory, _directoryLocationProvider.ApplicationFolderName, _directoryLocationProvider.ImageCacheFolderName));
			CheckDirectory(ImageCache);
		}

		public void CheckDirectory(string directoryPath)
		{
			try
			{
				if (Directory.Exists(directoryPath)) return;
				var cacheDirectory = Directory.CreateDirectory(directoryPath);
			}
			catch (Exception exception)
			{
				var message = "Failed to check cache directory - " + directoryPath;
				_logger.LogError(exception, message, "CheckDirectory");
				throw new Exceptions.FileSystemException(message, exception);
			}
		}
	}
}
