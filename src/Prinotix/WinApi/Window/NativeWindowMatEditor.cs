using System.Threading;

namespace Prinotix.WinApi.Window
{
    /// <summary>
    /// The hook on the material editor's window. The browser pauses it while a drop into the editor waits to be
    /// handed to the host, so that the drop is not taken for the editor's own; pauses nest.
    /// </summary>
    public static class NativeWindowMatEditor
    {
        private static int _pauses;

        public static bool IsPaused => Volatile.Read(ref _pauses) > 0;

        public static void Pause() => Interlocked.Increment(ref _pauses);

        public static void Resume()
        {
            if (Interlocked.Decrement(ref _pauses) < 0)
                Interlocked.Exchange(ref _pauses, 0);
        }
    }
}
