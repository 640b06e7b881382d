/*
 * Runs a background STA thread that drains a stack of render requests by calling the subclass's
 * RenderItems, and posts per-item results and a completion event back through an AsyncOperation
 * captured at construction. Render pushes a request under the stack's lock and sets _waitHandle to
 * wake the loop, while Stop and Dispose clear the stack, wake any wait and call
 * OnRenderQueueCleared. The loop counts failed passes that consumed nothing, backs off from the
 * fifth and drops the whole queue at the twentieth. When the loop ends, DisposeHandles releases
 * the handles and subclass resources once. Static helpers render a texture map through the host
 * bitmap manager and convert it to a GDI+ image, and StaMessagePump keeps window messages flowing
 * while the thread waits.
 */
using System;
using System.Collections.Generic;
using System.
                ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Threading;
using Autodesk.Max;
using Prinotix.Proxy;
using Prinotix.Thumbnail.Render;

namespace Prinotix.Thumbnail.InteractiveRender
{
    /// <summary>
    /// Subclasses supply Render(item, size, frame) and RenderItems, which the loop calls once per
    /// pass; TryPopRenderItem and OnAfterRenderItem are the protected means to take work and report
    /// a result.
    /// </summary>
    public abstract class RenderBase<TN> 
    {
        private readonly Thread _renderThread;
        /// <summary>
        /// Starts signalled, so nothing is paused until Pause resets it; the base class only sets
        /// and resets it.
        /// </summary>
        protected readonly ManualResetEvent _pauseEvent = new ManualResetEvent(true);
        /// <summary>
        /// Manual-reset and initially signalled, so the loop's first empty pass falls straight
        /// through its wait; after that it blocks until Render sets it. DisposeHandles sets the
        /// field to null, which TrySet and StaMessagePump.Wait tolerate.
        /// </summary>
        private EventWaitHandle _waitHandle = new ManualResetEvent(true);
        // Set when a render request arrives; cleared once the completion event has been posted.
        private volatile bool isProcessed;
        private volatile bool _isDisposing;
        private volatile bool _isDisposed;
        // Guards DisposeHandles so the handles are released only once.
        private int _handlesDisposed;
        protected volatile bool isPauseOneRender;
        /// <summary>
        /// A stack, so the most recently requested item is popped first; the instance is also the
        /// monitor that Push, Pop and Clear lock on.
        /// </summary>
        protected volatile Stack<IRenderData<TN>> RenderDataItems = new Stack<IRenderData<TN>>();
        protected bool disableRender;
        protected const double MAX_IMAGE_SIZE = 512;
        protected const int BMM_CLOSE_COMPLETE = 0;
        protected const int BMM_CLOSE_ABANDON = 1;
        private const int BMM_TRUE_64 = 7;
        private const int MaxConsecutiveFailures = 20;
        private const int BackoffFailureThreshold = 5;
        private const int MinBackoffDelay = 500;
        private const int MaxBackoffDelay = 5000;
        readonly AsyncOperation _asyncOperation;
        public event EventHandler<RenderEventArgs<TN>> AfterRenderItem;
        public event EventHandler<RunWorkerCompletedEventArgs> RenderCompleted;
        
        protected RenderBase()
        {
            // CreateOperation(null) captures the constructing thread's SynchronizationContext, so
            // every Post below delivers events on that context and not on the render thread.
            _asyncOperation = AsyncOperationManager.CreateOperation(null);
            // A background thread does not keep the process alive, and the apartment state must be
            // set before Start, as it is here.
            _renderThread = new Thread(RenderItemsInThread) { IsBackground = true, };
            _renderThread.SetApartmentState(ApartmentState.STA);
            _renderThread.Start();
        }

        /// <summary>
        /// Whether Dispose() has been requested (the render thread may still be
        /// finishing up). Internal loop guard.
        /// </summary>
        protected bool IsDisposing => _isDisposing;

        /// <summary>
        /// Whether Dispose() has been called or the render thread has shut down.
        /// </summary>
        public bool IsDisposed => _isDisposed;

        /// <summary>
        /// Whether items are waiting to be rendered.
        /// </summary>
        public bool IsBusy
        {
            get
            {
                // An item is popped before it is rendered, so the one in progress no longer counts
                // here.
                return !_isDisposed && RenderDataItems.Count > 0;
            }
        }

        public abstract Image Render(TN item, int renderSize, int frame = 0);

        public virtual void Render(IRenderData<TN> item)
        {
            if (_isDisposed)
                return;

            // Set before the push so that whichever pass empties the stack also sees a request to
            // report through RenderCompleted.
            isProcessed = true;

            lock (RenderDataItems)
            {
                RenderDataItems.Push(item);
                // Wakes any thread in Monitor.Wait on the stack; the base loop itself waits on
                // _waitHandle, which is set below.
                Monitor.PulseAll(RenderDataItems);
            }
            // Dispose may have run since the first check; TrySet also catches
            // ObjectDisposedException if the handle was released in between.
            if (_isDisposed)
                return;

            TrySet(_waitHandle);
        }

        /// <summary>
        /// Drops only the pending requests; the item being rendered was already popped and the
        /// thread keeps running.
        /// </summary>
        public void Stop()
        {
            if (_isDisposed || _renderThread == null)
                return;

            lock (RenderDataItems)
            {
                RenderDataItems.Clear();
                // Resumes as well, so a paused renderer does not stay blocked with an emptied
                // queue.
                Resume();
                Monitor.PulseAll(RenderDataItems);
            }
            // Called outside the lock, so an override does not run while holding the stack's
            // monitor.
            OnRenderQueueCleared();
        }

        /// <summary>
        /// Called whenever the render queue is cleared, so subclasses can release resources
        /// tied to items that will never be rendered. Base is a no-op.
        /// </summary>
        protected virtual void OnRenderQueueCleared()
        {
        }

        public void Pause()
        {
            // Ignored once disposal has begun, so it cannot undo the Set that Dispose performs to
            // release a paused wait.
            if (_isDisposed || _isDisposing)
                return;

            TryReset(_pauseEvent);
        }

        public void Resume()
        {
            TrySet(_pauseEvent);
        }

        /// <summary>
        /// Does not join the thread: it flags disposal, empties the queue and wakes both handles,
        /// and the render thread then leaves its loop and releases the handles in DisposeHandles.
        /// </summary>
        public virtual void Dispose()
        {
            if (_isDisposed || _isDisposing)
                return;

            _isDisposing = true;
            _isDisposed = true;

            // Clearing the handlers here also drops events already posted but not yet delivered,
            // because PostHandler checks the handlers again.
            AfterRenderItem = null;
            RenderCompleted = null;

            lock (RenderDataItems)
            {
                RenderDataItems.Clear();
                Monitor.PulseAll(RenderDataItems);
            }
            OnRenderQueueCleared();

            // Wake any wait the loop is currently blocked in so it can observe
            // the disposal and bail out promptly.
            TrySet(_pauseEvent);
            TrySet(_waitHandle);
        }

        /// <summary>
        /// Called from the render thread; the event args carry the item, flag and image across to
        /// the captured context.
        /// </summary>
        protected void OnAfterRenderItem(IRenderData<TN> item, ThumbFlag thumbFlag, Image image)
        {
            if (AfterRenderItem != null && !IsDisposed)
            {
                RenderEventArgs<TN> renderEventArgs = new RenderEventArgs<TN>(item, thumbFlag, image);
                _asyncOperation.Post(PostHandler, renderEventArgs);
            }
        }

        /// <summary>
        /// Runs on the captured context; the handler is read again because Dispose may have cleared
        /// it between Post and delivery.
        /// </summary>
        private void PostHandler(object args)
        {
            if (args is RenderEventArgs<TN> renderEventArgs && AfterRenderItem != null)
            {
                AfterRenderItem.Invoke(this, renderEventArgs);
            }
            else if (args is RunWorkerCompletedEventArgs completedEventArgs && RenderCompleted != null)
            {
                RenderCompleted.Invoke(this, completedEventArgs);
            }
        }

        private void RenderItemsInThread()
        {
            int consecutiveFailures = 0;
            int backoffDelay = 0;
            // The first exception since the stack was last empty; it becomes
            // RunWorkerCompletedEventArgs.Error and is then cleared.
            Exception firstError = null;
            try
            {
                while (!_isDisposed)
                {
                    // Snapshot used to tell a failing pass that still consumed items from one
                    // stuck on the same item. Example: 3 queued, RenderItems pops one then throws,
                    // the count is 2 and the failure counter resets; if it throws before popping,
                    // the count stays 3 and the counter rises.
                    int countBefore = RenderDataItems.Count;
                    try
                    {
                        RenderItems();
                        consecutiveFailures = 0;
                        backoffDelay = 0;
                    }
                    catch (Exception exception)
                    {
                        Logging.Instance.Error(exception);
                        if (firstError == null)
                            firstError = exception;

                        // The queue moved on, so the failure is not a stuck item.
                        if (RenderDataItems.Count < countBefore)
                        {
                            consecutiveFailures = 0;
                            backoffDelay = 0;
                        }
                        else
                        {
                            consecutiveFailures++;
                        }
                    }

                    if (_isDisposed)
                        return;

                    // After 20 failed passes in a row that consumed nothing, the remaining items
                    // are dropped; since the stack is then empty, the completion event below
                    // reports firstError.
                    if (consecutiveFailures >= MaxConsecutiveFailures)
                    {
                        Logging.Instance.Error(firstError, string.Format("{0}: {1} послідовних збоїв без просування черги; залишок ({2}) відкинуто, автоповтори припинено.", GetType().Name, consecutiveFailures, RenderDataItems.Count), null);
                        consecutiveFailures = 0;
                        backoffDelay = 0;
                        lock (RenderDataItems)
                        {
                            RenderDataItems.Clear();
                        }
                        OnRenderQueueCleared();
                    }
                    else if (consecutiveFailures >= BackoffFailureThreshold)
                    {
                        // Doubling from 500 ms up to 5000 ms: failures 5, 6, 7 and 8 sleep 500,
                        // 1000, 2000 and 4000 ms, and failures 9 to 19 sleep 5000 ms each.
                        backoffDelay = backoffDelay == 0 ? MinBackoffDelay : Math.Min(backoffDelay * 2, MaxBackoffDelay);
                        Thread.Sleep(backoffDelay);
                    }

                    if (_isDisposed)
                        return;

                    if (RenderDataItems.Count == 0)
                    {
                        // isProcessed limits this to one completion event per burst of requests;
                        // firstError is cleared even when no event is posted.
                        if (RenderCompleted != null && isProcessed)
                        {
                            isProcessed = false;
                            RunWorkerCompletedEventArgs completedEventArgs = new RunWorkerCompletedEventArgs(null, firstError, false);
                            _asyncOperation.Post(PostHandler, completedEventArgs);
                        }
                        firstError = null;
                    }

                    // Waits only when there is nothing to render, and waits through the message
                    // pump so the STA thread keeps dispatching messages.
                    if (!_isDisposed && RenderDataItems.Count == 0)
                        WaitWithMessagePump(_waitHandle);

                    // Reset after the wait so the next empty pass blocks until Render sets the
                    // handle again; while items remain it stays set and the loop keeps running.
                    if (RenderDataItems.Count == 0 && !_isDisposed)
                        _waitHandle?.Reset();
                }
            }
            catch (Exception exception)
            {
                Logging.Instance.Error(exception);
            }
            finally
            {
                // Runs on the render thread whether the loop ended through disposal or through an
                // exception outside the inner try.
                DisposeHandles();
            }
        }

        /// <summary>
        /// The check and the Pop share one lock, so a concurrent Stop or Dispose clearing the stack
        /// cannot make Pop run on an empty stack.
        /// </summary>
        protected bool TryPopRenderItem(out IRenderData<TN> item)
        {
            lock (RenderDataItems)
            {
                if (RenderDataItems.Count == 0)
                {
                    item = null;
                    return false;
                }

                item = RenderDataItems.Pop();
                return true;
            }
        }

        /// <summary>
        /// Unlike Stop, it neither resumes nor calls OnRenderQueueCleared.
        /// </summary>
        protected void ClearRenderItems()
        {
            lock (RenderDataItems)
            {
                RenderDataItems.Clear();
            }
        }

        /// <summary>
        /// On .NET Framework this attribute lets the catch below also receive corrupted-state
        /// exceptions such as access violations raised by the native render.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected static Image RenderTexMap(ITexmap textMap, Size imageSize, int frame = 0)
        {
            if (textMap == null)
                return null;

            IGlobal gi = GlobalInterface.Instance;
            Image thumb = null;
            using (var inf = gi.BitmapInfo.Create())
            {
                inf.SetType(BMM_TRUE_64);
                inf.SetWidth((ushort)imageSize.Width);
                inf.SetHeight((ushort)imageSize.Height);

                // Returns null when the manager cannot create a bitmap for this info.
                using (var bmp = gi.TheManager.Create(inf))
                {
                    if (bmp == null)
                    {
                        return null;
                    }

                    inf.SetGamma(2.2f);
                    try
                    {
                        // Renders the given frame into the host bitmap, then copies it into a GDI+
                        // image before the host bitmap is released.
                        textMap.RenderBitmap(frame, bmp, 1f, true);
                        thumb = CopyToBitmap(bmp);
                    }
                    catch (Exception exception)
                    {
                        Logging.Instance.Error(exception);
                        return null;
                    }

                    // The host bitmap is closed and deleted through the manager before the using
                    // blocks dispose the wrappers.
                    bmp.Close(inf, BMM_CLOSE_COMPLETE);
                    inf.ResetPiData();
                    gi.TheManager.DelBitmap(bmp);
                    inf.ResetPiData();
                }
            }

            // A generation-0 collection in Optimized mode, which the runtime may choose to skip.
            GC.Collect(0, GCCollectionMode.Optimized);
            return thumb;
        }

        // clones bitmap from Bitmap interface to const .Net version
        protected static Image CopyToBitmap(IBitmap srcBitmap)
        {
            if (srcBitmap == null)
                return null;

            IGlobal global = GlobalInterface.Instance;

            int width = srcBitmap.Width;
            int height = srcBitmap.Height;
            Bitmap imgBitmap = new Bitmap(srcBitmap.Width, srcBitmap.Height, PixelFormat.Format32bppArgb);

            // One colour object is reused to read every pixel, one GetPixels call per pixel.
            using (var pix = global.BMM_Color_fl.Create(0, 0, 0, 0))
            {
                for (int h = 0; h < height; h++)
                {
                    for (int w = 0; w < width; w++)
                    {
                        srcBitmap.GetPixels(w, h, 1, pix);
                        // Float channels are scaled by 255 and truncated, so 0.5 gives 127; the
                        // three-argument FromArgb sets alpha to 255, so the copy is opaque.
                        Color color = Color.FromArgb((int)(pix.R * 255), (int)(pix.G * 255), (int)(pix.B * 255));
                        imgBitmap.SetPixel(w, h, color);
                    }
                }
            }

            // When gamma correction is enabled, re-encode with the inverse file gamma
            // (1 / FileInGamma) if it differs noticeably from 1.
            if (global.GammaMgr.IsEnabled)
            {
                float fileInGamma = global.GammaMgr.FileInGamma;
                // Example: a FileInGamma of 1.005 is within 0.01 of 1 and leaves the image as
                // copied.
                if (Math.Abs(fileInGamma - 1f) > 0.01f)
                {
                    float invGamma = 1f / fileInGamma;
                    using (ImageAttributes attributes = new ImageAttributes())
                    {
                        attributes.SetGamma(invGamma, ColorAdjustType.Bitmap);
                        Bitmap corrected = new Bitmap(imgBitmap.Width, imgBitmap.Height, PixelFormat.Format32bppArgb);
                        using (Graphics g = Graphics.FromImage(corrected))
                        {
                            // Draws the bitmap onto a new one with the gamma attributes; e.g.
                            // FileInGamma 2.2 gives gamma 0.4545.
                            g.DrawImage(imgBitmap, new Rectangle(0, 0, imgBitmap.Width, imgBitmap.Height), 0, 0, imgBitmap.Width, imgBitmap.Height, GraphicsUnit.Pixel, attributes);
                        }
                        // The uncorrected copy is disposed, and the caller receives the corrected
                        // bitmap.
                        imgBitmap.Dispose();
                        imgBitmap = corrected;
                    }
                }
            }

            return imgBitmap;
        }

        /// <summary>
        /// Called once per loop pass; an exception is logged and counted by the loop, and a pass
        /// that leaves items queued makes the loop call it again without waiting.
        /// </summary>
        protected abstract void RenderItems();

        /// <summary>
        /// Releases the wait handles and subclass render resources once the render loop
        /// has ended. Runs only once per instance.
        /// </summary>
        private void DisposeHandles()
        {
            // Exchange returns the previous value, so only the first caller proceeds.
            if (Interlocked.Exchange(ref _handlesDisposed, 1) != 0)
                return;

            _isDisposed = true;
            _isDisposing = false;

            if (RenderDataItems != null)
            {
                lock (RenderDataItems)
                {
                    RenderDataItems.Clear();
                }
            }

            // Each release step logs its own exception, so a failure in one does not skip the
            // next.
            try
            {
                OnRenderQueueCleared();
            }
            catch (Exception exception)
            {
                Logging.Instance.Error(exception);
            }

            try
            {
                DisposeRenderResources();
            }
            catch (Exception exception)
            {
                Logging.Instance.Error(exception);
            }

            AfterRenderItem = null;
            RenderCompleted = null;

            // The field is cleared before the handle is disposed, so later TrySet calls see null;
            // a caller that already read the handle gets ObjectDisposedException, which TrySet
            // catches.
            EventWaitHandle waitHandle = _waitHandle;
            _waitHandle = null;
            waitHandle?.Dispose();

            // After this, Pause and Resume reach a disposed handle and TrySet and TryReset return
            // false.
            _pauseEvent?.Dispose();
        }

        /// <summary>
        /// Releases subclass render resources during the render thread's teardown.
        /// </summary>
        protected virtual void DisposeRenderResources()
        {
        }

        /// <summary>
        /// Blocks the render loop on the handle while keeping the thread's message pump serviced.
        /// </summary>
        private void WaitWithMessagePump(EventWaitHandle handle) => StaMessagePump.Wait(handle);

        /// <summary>
        /// Returns false when the handle is null or already disposed; TryReset below does the same
        /// for Reset.
        /// </summary>
        private static bool TrySet(EventWaitHandle handle)
        {
            try
            {
                return handle?.Set() == true;
            }
            catch (ObjectDisposedException)
            {
                return false;
            }
        }

        private static bool TryReset(EventWaitHandle handle)
        {
            try
            {
                return handle?.Reset() == true;
            }
            catch (ObjectDisposedException)
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Blocking primitive for the render thread that keeps the STA thread's message
    /// pump alive while waiting on a handle.
    /// </summary>
    internal static class StaMessagePump
    {
        // Wake on QS_ALLINPUT so the thread dispatches posted/sent window messages while blocked.
        [DllImport("user32.dll", SetLastError = true)]
        private static extern uint MsgWaitForMultipleObjectsEx(uint nCount, IntPtr[] pHandles,
            uint dwMilliseconds, uint dwWakeMask, uint dwFlags);

        /// <summary>
        /// Wake mask for any kind of queued input or message.
        /// </summary>
        private const uint QS_ALLINPUT = 0x04FF;
        private const uint WAIT_OBJECT_0 = 0x00000000;
        private const uint WAIT_FAILED = 0xFFFFFFFF;
        private const uint INFINITE = 0xFFFFFFFF;
        private const uint MWMO_INPUTAVAILABLE = 0x0004;

        /// <summary>
        /// A null handle returns at once, as if signalled; the caller's loop then rechecks its
        /// state.
        /// </summary>
        public static void Wait(EventWaitHandle handle)
        {
            if (handle == null)
                return;

            // Passes the raw handle, so the EventWaitHandle has to stay open for as long as the
            // native wait runs.
            IntPtr[] handles = { handle.SafeWaitHandle.DangerousGetHandle() };

            while (true)
            {
                // MWMO_INPUTAVAILABLE also wakes for input that was already in the queue before
                // the call.
                uint result = MsgWaitForMultipleObjectsEx(1, handles, INFINITE, QS_ALLINPUT, MWMO_INPUTAVAILABLE);

                if (result == WAIT_OBJECT_0)
                    return;

                // A failed wait returns as if signalled, leaving the render loop to decide whether
                // to wait again.
                if (result == WAIT_FAILED)
                    return;

                // A message woke us: dispatch it, then go back to waiting.
                System.Windows.Forms.Application.DoEvents();
            }
        }
    }
}
