/*
 * Supplies string paths for named folders: local data, company, buddy, work, image cache, storage,
 * browser profiles, data and app parent.
 */
namespace TordeNia.Widget.BuddyCommon
{
	public interface IDirectoryLocationProvider
	{
		string LocalDataFolder { get; }
		string CompanyFolder { get; }
		string BuddyFolder { get; }
		string WorkFolder { get; }
		string ImageCache { get; }
		string StorageFolder { get; }
		string WebBrowserProfilesFolder { get; }
		string DataFolder { get; }
		string AppParentFolder { get; }
	}
}
