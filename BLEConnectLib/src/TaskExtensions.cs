/*
 * Adds a timeout to a task by racing it against a delay. The task's result or exception is
 * returned if the task finishes first; otherwise a TimeoutException is thrown while the task keeps
 * running.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace BLEConnectLib
{
    public static class TaskExtensions
    {
        public static async Task<TResult> TimeoutAfter<TResult>(this Task<TResult> task, TimeSpan timeout)
        {
            using (var timeoutCancellationTokenSource = new CancellationTokenSource())
            {
                var cancellationToken = timeoutCancellationTokenSource.Token;
                if (await Task.WhenAny(task, Task.Delay(timeout, cancellationToken)) == task)
                {
                    // Cancels the pending delay so its timer is released once the task has won.
                    timeoutCancellationTokenSource.Cancel();
                    return await task;
                }

                throw new TimeoutException("The operation has timed out.");
            }
        }
    }
}
