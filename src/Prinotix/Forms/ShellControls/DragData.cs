namespace Prinotix.Forms.ShellControls { public class DragData { } }
