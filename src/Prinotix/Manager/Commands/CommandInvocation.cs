namespace Prinotix.Manager.Commands
{
    /// <summary>How a command was started: its target is read differently for each (TreeCommandTarget).</summary>
    public enum CommandInvocation
    {
        Keyboard,
        Toolbar,
        MenuMouse,
        MenuKeyboard,
    }
}
