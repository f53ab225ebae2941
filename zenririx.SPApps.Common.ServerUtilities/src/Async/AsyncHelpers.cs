using System;
using System.Threading.Tasks;

namespace zenririx.SPApps.Common.ServerUtilities.Async
{
    /// <summary>
    /// Runs an asynchronous call to its end from synchronous code. The call starts on the thread pool,
    /// so a captured synchronization context (ASP.NET, UI) cannot deadlock it; its exception is thrown
    /// unwrapped.
    /// </summary>
    public static class AsyncHelpers
    {
        public static void RunSync(Func<Task> task)
        {
            Task.Run(task).GetAwaiter().GetResult();
        }

        public static T RunSync<T>(Func<Task<T>> task)
        {
            return Task.Run(task).GetAwaiter().GetResult();
        }
    }
}
