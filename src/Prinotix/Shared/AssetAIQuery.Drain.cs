using System;
using System.IO.Pipes;

namespace Prinotix.Shared
{
    public static partial class AssetAIQuery
    {
        /// <summary>
        /// Waits until the other end has read everything written to the pipe. Only Windows pipes
        /// can be drained: on Unix a named pipe is a socket that delivers what was written before
        /// it closes, so there is nothing to wait for (and WaitForPipeDrain is not supported).
        /// </summary>
        public static void DrainPipe(PipeStream pipe)
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                pipe.WaitForPipeDrain();
        }
    }
}
