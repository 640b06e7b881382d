namespace Prinotix.Manager.ShellControls { public class Favorites : FolderBase { } }
