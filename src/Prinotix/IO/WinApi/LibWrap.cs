namespace Prinotix.IO.WinApi { public static class LibWrap { } }
