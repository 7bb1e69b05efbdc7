/*
 * Wraps a SemaphoreSlim so that blocked callers are let through in the order they queued. Each
 * Wait call adds its own completion source to a FIFO queue and starts an asynchronous semaphore
 * wait. Whenever a slot is granted, the oldest queued source is completed. Release frees one slot,
 * which lets the next queued caller proceed.
 */
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace Torvilix.Connectivity.Common.Threading
{
    public class SemaphoreQueue
    {
        private readonly ConcurrentQueue<TaskCompletionSource<bool>> _queue =
            new ConcurrentQueue<TaskCompletionSource<bool>>();

        private readonly SemaphoreSlim _semaphore;

        public SemaphoreQueue(int initialCount)
        {
            _semaphore = new SemaphoreSlim(initialCount);
        }

        /// <summary>
        /// With a maxCount, a Release that would push the count above it throws
        /// SemaphoreFullException.
        /// </summary>
        public SemaphoreQueue(int initialCount, int maxCount)
        {
            _semaphore = new SemaphoreSlim(initialCount, maxCount);
        }

        public void Wait()
        {
            // Blocks the calling thread until a granted slot completes the completion source at
            // the head of the queue.
            WaitAsync().Wait();
        }
        
        public void Release()
        {
            _semaphore.Release();
        }
        
        private Task WaitAsync()
        {
            TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
            _queue.Enqueue(tcs);

            // The continuation completes the oldest queued source, not necessarily the one created
            // by this call, so callers are released first-in-first-out even if the semaphore
            // grants waits in another order.
            _semaphore.WaitAsync().ContinueWith(t =>
            {
                if (_queue.TryDequeue(out TaskCompletionSource<bool>? popped))
                {
                    popped?.SetResult(true);
                }
            });

            return tcs.Task;
        }
    }
}
