namespace Prinotix.Forms.WinApi { public static class Win32Api { } }
