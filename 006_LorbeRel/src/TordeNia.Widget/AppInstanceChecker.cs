using System.Threading;

namespace TordeNia.Widget
{
    /// <summary>
    /// Tells whether another instance of the application runs for this user. The first instance holds a named mutex
    /// for as long as it runs.
    /// </summary>
    public static class AppInstanceChecker
    {
        private static Mutex _instanceMutex;

        /// <returns>true when no other instance runs.</returns>
        public static bool CheckForClash(bool isForMiniApp)
        {
            var name = $@"Local\{AppConstants.ApplicationName}{(isForMiniApp ? ".Toolbar" : string.Empty)}";
            _instanceMutex = new Mutex(true, name, out var createdNew);
            return createdNew;
        }
    }
}
