namespace Prinotix.Manager.ShellControls { public interface ISystemFolder { } }
