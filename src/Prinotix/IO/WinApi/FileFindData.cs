namespace Prinotix.IO.WinApi { public struct FileFindData { } }
