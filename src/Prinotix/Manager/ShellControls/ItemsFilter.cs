namespace Prinotix.Manager.ShellControls { public static class ItemsFilter { } }
