/*
 * Collects tasks from any thread so that a caller can later await all of them together.
 */
namespace TordeNia.Widget.Common
{
    using System.Collections.Concurrent;
    using System.Threading.Tasks;
    using BuddyCommon;

    public class ImportantTaskRegistry : IImportantTaskRegistry
    {
        private readonly ConcurrentBag<Task> _tasks = new();

        public void AddTask(Task task)
        {
            _tasks.Add(task);
        }

        public async Task CompleteTasksAsync()
        {
            // Only tasks in the bag at this moment are awaited, and none are ever removed.
            await Task.WhenAll(_tasks);
        }
    }
}
