/*
 * Runs the given action on the thread pool through Task.Run and returns the task that tracks it.
 */
using System;
using System.Threading.Tasks;

namespace Torvilix.Connectivity.Common.Threading
{
    public class RealTaskInvoker : ITaskInvoker
    {
        public Task Run(Action action)
        {
            return Task.Run(action);
        }
    }
}
