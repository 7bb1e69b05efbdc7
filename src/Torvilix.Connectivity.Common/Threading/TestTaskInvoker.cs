/*
 * Runs the action synchronously on the calling thread and returns an already completed task, so
 * tests see its effects before Run returns.
 */
using System;
using System.Threading.Tasks;

namespace Torvilix.Connectivity.Common.Threading
{
    public class TestTaskInvoker : ITaskInvoker
    {
        public static ITaskInvoker Instance => new TestTaskInvoker();
        
        public Task Run(Action action)
        {
            action.Invoke();
            return Task.CompletedTask;
        }
    }
}
