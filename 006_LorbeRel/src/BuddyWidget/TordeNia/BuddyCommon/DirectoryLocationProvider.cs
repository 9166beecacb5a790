using System;

namespace TordeNia.Widget.BuddyCommon;

/// <summary>
///     Returns platform specific file system directories
/// </summary>
public class DirectoryLocationProvider : IDirectoryLocationProvider
{
    /// <summary>
    ///     Gets local application data path for current user.
    /// </summary>
    public string LocalDataFolder => Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

    /// <summary>
    /// This is a relative segment with a trailing slash. Each path getter below places it after
    /// LocalDataFolder and a backslash.
    /// </summary>
    public string CompanyFolder => "MD/GPBuddy/";

    public string BuddyFolder => "MD/GPBuddy/Buddy/";

    /// <summary>
    ///     Gets local work folder.
    /// </summary>
    public string WorkFolder
    {
        get
        {
            // The path is built again on every read and never cached, so a changed
            // LocalApplicationData location shows up on the next read. AppParentFolder returns
            // this same value.
            var path = string.Concat(new[]
            {
                LocalDataFolder,
                "\\",
                CompanyFolder,
                "\\",
                BuddyFolder,
                "work/"
            });

            return path;
        }
    }

    /// <summary>
    ///     Gets local image cache.
    /// </summary>
    public string ImageCache
    {
        get
        {
            var path = string.Concat(new[]
            {
                LocalDataFolder,
                "\\",
                CompanyFolder,
                "\\",
                BuddyFolder,
                "ImageBrowserControl/"
            });

            return path;
        }
    }

    /// <summary>
    ///     Gets storage cache.
    /// </summary>
    public string StorageFolder
    {
        get
        {
            var path = string.Concat(new[]
            {
                LocalDataFolder,
                "\\",
                CompanyFolder,
                "\\",
                BuddyFolder,
                @"GPBuddy/storage/"
            });

            return path;
        }
    }

    /// <summary>
    ///     Gets the folder whose sub-folders hold the application's temporary files; they are removed on quit.
    /// </summary>
    public string AppParentFolder => WorkFolder;

    public string WebBrowserProfilesFolder
    {
        get
        {
            // Every path built here ends with a forward slash, so a file name can be appended
            // without adding another separator.
            var path = string.Concat(new[]
            {
                LocalDataFolder,
                "\\",
                CompanyFolder,
                "\\",
                BuddyFolder,
                @"webBrowserProfiles/"
            });

            return path;
        }
    }

    /// <summary>
    ///     Gets local data folder.
    /// </summary>
    public string DataFolder
    {
        get
        {
            // Only the final segment differs from the other getters. Keep the shared prefix
            // identical so all folders stay under one root.
            var combinedPath = string.Concat(new[]
            {
                LocalDataFolder,
                "\\",
                CompanyFolder,
                "\\",
                BuddyFolder,
                "files/"
            });

            return combinedPath;
        }
    }
}
