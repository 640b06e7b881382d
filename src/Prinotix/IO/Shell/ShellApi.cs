namespace Prinotix.IO.Shell { public static class ShellApi { } }
