/*
 * Checks that a SemaphoreQueue created with zero free slots hands each release to the blocked
 * waiters in the order they started waiting.
 */
using Torvilix.Connectivity.Common.Threading;

namespace Torvilix.ErpLight.Tests;

public class SemaphoreQueueTests
{
    [Fact]
    public void ReleasesWaitersInQueueOrder()
    {
        var queue = new SemaphoreQueue(0);
        var released = new List<int>();
        for (var i = 1; i <= 3; i++)
        {
            var n = i;
            var thread = new Thread(() => { queue.Wait(); lock (released) released.Add(n); }) { IsBackground = true };
            thread.Start();
            // Each thread must already be blocked in Wait before the next one starts; otherwise
            // the scheduler, not the loop, would decide their order in the queue.
            Assert.True(SpinWait.SpinUntil(() => thread.ThreadState.HasFlag(ThreadState.WaitSleepJoin), 5000));
        }
        for (var i = 1; i <= 3; i++)
        {
            queue.Release();
            Assert.True(SpinWait.SpinUntil(() => { lock (released) return released.Count == i; }, 5000));
        }
        Assert.Equal([1, 2, 3], released);
    }
}
