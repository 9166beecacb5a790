/*
 * Registry that takes tasks one at a time through AddTask and has CompleteTasksAsync as its single
 * asynchronous completion call.
 */
using System.Threading.Tasks;

namespace TordeNia.Widget.BuddyCommon
{
	public interface IImportantTaskRegistry
	{
		Task CompleteTasksAsync();

		void AddTask(Task task);
	}
}
