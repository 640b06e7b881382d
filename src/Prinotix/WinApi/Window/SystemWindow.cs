namespace Prinotix.WinApi.Window { public class SystemWindow { } }
