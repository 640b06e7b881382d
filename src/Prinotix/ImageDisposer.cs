/*
 * Disposes images on a thread-pool worker so that callers never block on Dispose. Producers push
 * images into a shared concurrent queue. A flag flipped with Interlocked lets at most one consumer
 * loop run at a time. That loop drains the queue, clears the flag, and restarts itself if items
 * arrived while it was finishing.
 */
using System.Collections.Concurrent;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;

namespace Prinotix
{
    /// <summary>
    /// 使用生产者-消费者模式的线程安全图像释放器。
    /// </summary>
    internal static class ImageDisposer
    {
        private static readonly ConcurrentQueue<Image> _disposeQueue = new ConcurrentQueue<Image>();
        private static int _isDisposing = 0; // 0: false, 1: true

        /// <summary>
        /// 将图像添加到释放队列中。
        /// 这是一个线程安全且非阻塞的操作。
        /// </summary>
        /// <param name="image">要释放的图像。</param>
        public static void Enqueue(Image image)
        {
            if (image == null)
            {
                // Null is dropped here, so the consumer loop never calls Dispose on a null entry.
                return;
            }

            // The image is enqueued before the flag is tested. If a finishing consumer resets the
            // flag just after this enqueue, its recheck of the queue still sees the image and
            // restarts.
            _disposeQueue.Enqueue(image);

            // 尝试启动消费者任务。如果已经在运行，则此操作会失败。
            if (Interlocked.CompareExchange(ref _isDisposing, 1, 0) == 0)
            {
                // 在线程池线程中启动消费者处理循环。
                Task.Run(ProcessQueue);
            }
        }

        /// <summary>
        /// 消费者任务，处理队列中的所有项目。
        /// </summary>
        private static void ProcessQueue()
        {
            try
            {
                // 当队列中有项目时，持续处理。
                while (_disposeQueue.TryDequeue(out Image image))
                {
                    try
                    {
                        image.Dispose();
                    }
                    catch
                    {
                        // 捕获并忽略在释放过程中可能发生的异常。
                        // 这是为了防止单个释放失败影响整个队列的处理。
                    }
                }
            }
            finally
            {
                // 处理完成后，将状态重置为0。
                Interlocked.Exchange(ref _isDisposing, 0);

                // 再次检查队列是否为空，以防在重置状态的同时有新的项目被添加。
                // 如果仍有项目，则重新启动处理任务。
                if (!_disposeQueue.IsEmpty && Interlocked.CompareExchange(ref _isDisposing, 1, 0) == 0)
                {
                    // The restart also needs the compare-exchange, so that a concurrent Enqueue
                    // that won the flag first does not lead to a second consumer.
                    Task.Run(ProcessQueue);
                }
            }
        }
    }
}
