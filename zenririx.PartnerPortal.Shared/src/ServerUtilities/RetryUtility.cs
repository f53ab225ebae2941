/*
 * Runs an action again after failures, doubling the wait between tries. ExecuteWithRetry lets the
 * caller decide per exception whether to keep trying and reports whether it succeeded. The two
 * OrThrowError variants retry every exception and, once the attempts run out, throw a new
 * exception carrying only the first error message. With the defaults, the waits are 500, 1000 and
 * so on up to 256000 ms, about 8.5 minutes in total across ten failures.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace zenririx.PartnerPortal.Shared.ServerUtilities
{
    public class RetryUtility
    {
        public static bool ExecuteWithRetry(Action execute,
            Func<Exception, bool> fnContinue,
            int retryCount = 10,
            int delay = 500)
        {
            var retryAttempts = 0;
            var backoffInterval = delay;
            {
                // A retryCount of zero or less skips the loop: the action never runs and false is
                // returned.
                while (retryAttempts < retryCount)
                {
                    try
                    {
                        execute();
                        return true;
                    }
                    catch (Exception ex)
                    {
                        if (!fnContinue(ex))
                        {
                            // A rejected exception is rethrown with its original stack, and no
                            // more attempts are made.
                            throw;
                        }
                        // The wait also happens after the last failed attempt, before false is
                        // returned.
                        Thread.Sleep(backoffInterval);
                        retryAttempts++;
                        backoffInterval = backoffInterval * 2;
                    }
                }
            }
            return false;
        }

        public static void ExecuteWithRetryOrThrowError(Action execute,
            int retryCount = 10,
            int delay = 500)
        {
            var firstErrorMsg = "";
            // The predicate always returns true, so every exception is retried. It keeps only the
            // first message; later errors and the exception objects are lost.
            var successful = ExecuteWithRetry(execute, ex =>            {
                if(string.IsNullOrEmpty(firstErrorMsg))
                {
                    firstErrorMsg = ex.Message;
                }

                return true;
            }, 
            retryCount, delay);
            if (! successful)
            {
                // The thrown exception carries no inner exception, only the first message. That
                // message is empty when retryCount is zero or less.
                throw new Exception($"Maximum retry attempts {retryCount} has be attempted. Error: {firstErrorMsg}");
            }
        }


        public static async Task ExecuteWithRetryOrThrowErrorAsync(Func<Task> execute,
            int retryCount = 10,
            int delay = 500)
        {
            var retryAttempts = 0;
            var backoffInterval = delay;
            var firstErrorMsg = "";

            while (retryAttempts < retryCount)
            {
                try
                {
                    await execute().ConfigureAwait(false);
                    return;
                }
                catch (Exception ex)
                {
                    if (string.IsNullOrEmpty(firstErrorMsg))
                    {
                        firstErrorMsg = ex.Message;
                    }
                    // Wait until the backoff period is elapsed
                    await Task.Delay(backoffInterval).ConfigureAwait(false);
                    // Same doubling as the synchronous version, but the thread is released while
                    // waiting.
                    retryAttempts++;
                    backoffInterval = backoffInterval * 2;
                }
            }
            // Reached only after every attempt failed, or at once when retryCount is zero or less.
            throw new Exception($"Maximum retry attempts {retryCount} has been attempted. Error: {firstErrorMsg}");
        }
    }
}
