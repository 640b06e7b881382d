namespace Prinotix.IO { public class ShellData { } }
