namespace Prinotix.Manager.Install {
    using System;
    using System.Windows.Forms;

    /// <summary>"HWND" wrapper for setting a parent window</summary>
    public class WindowWrapper : IWin32Window {
        /// <summary>C# style constructor</summary>
        public WindowWrapper() {
        }

        /// <summary>C# style constructor</summary>
        /// <param name="handle">Window handle</param>
        public WindowWrapper(IntPtr handle) {
            this.Handle = handle;
        }

        /// <summary>C# style constructor</summary>
        /// <param name="handle">Window handle</param>
        public WindowWrapper(int handle) {
            this.Handle = (IntPtr)handle;
        }

        /// <summary>Window handle</summary>
        public IntPtr Handle {
            get;
            // Only the constructors and SetHandle change it; the parameterless constructor leaves
            // it IntPtr.Zero.
            private set;
        }

        /// <summary>Sets the window handle</summary>
        /// <param name="handle">Window handle</param>
        public void SetHandle(int handle) {
            // An int always fits, so this cast never throws.
            this.Handle = (IntPtr)handle;
        }

        /// <summary>Sets the window handle</summary>
        /// <param name="handle">Window handle</param>
        public void SetHandle(IntPtr handle) {
            this.Handle = handle;
        }

        /// <summary>Sets the window handle</summary>
        /// <param name="handle">Window handle</param>
        public void SetHandle(long handle) {
            // In a 32-bit process, a value beyond the int range makes this cast throw
            // OverflowException.
            this.Handle = (IntPtr)handle;
        }
    }
}
