using System;
using System.Drawing;
using System.Windows.Forms;

namespace Prinotix.Manager.Shell
{
    using Resources = Prinotix.Manager.Localization.Properties.Resources;

    /// <summary>The command chosen in the files' context menu.</summary>
    public enum ContextMenuResult
    {
        Cancel,
        Cut,
        Copy,
        Paste,
        Delete,
        Rename,
        Refresh,
        /// <summary>Rename chosen on a file or a folder, reported before the window renames.</summary>
        CommandFileRename,
        CommandFolderRename,
        /// <summary>No menu was shown.</summary>
        Additional2
    }

    /// <summary>
    /// The context menu of files and folders in the explorer: the file commands that the window carries
    /// out itself (cut, copy, paste, delete, rename, refresh). <see cref="Show(Control, Point, string[])"/>
    /// shows it at the mouse and returns the command chosen once it closes.
    /// </summary>
    public class ShellContextMenu
    {
        /// <summary>Raised with the command chosen; a handler that cancels it leaves the command undone.</summary>
        public event EventHandler<MenuResultEventArgs> MenuResult;

        /// <summary>Whether Rename is offered.</summary>
        public bool AllowRename { get; set; }

        public ContextMenuResult Show(Control control, string[] paths) =>
            Show(control, control.PointToClient(Control.MousePosition), paths);

        public ContextMenuResult Show(Control control, Point location, string[] paths)
        {
            if (paths == null || paths.Length == 0) return ContextMenuResult.Additional2;
            var result = ContextMenuResult.Cancel;
            using var menu = new ContextMenuStrip();
            void Add(string text, ContextMenuResult command) =>
                menu.Items.Add(text, null, (s, e) => result = command);
            Add("Cut", ContextMenuResult.Cut);
            Add(Resources.Common_Copy, ContextMenuResult.Copy);
            Add("Paste", ContextMenuResult.Paste);
            Add("Delete", ContextMenuResult.Delete);
            if (AllowRename) Add(Resources.Common_Rename, ContextMenuResult.Rename);
            Add(Resources.Commands_Refresh, ContextMenuResult.Refresh);
            menu.Show(control, location.IsEmpty ? control.PointToClient(Control.MousePosition) : location);
            // The menu is modal for the caller: it waits here until the menu has closed.
            while (menu.Visible) Application.DoEvents();
            Application.DoEvents();

            if (result == ContextMenuResult.Rename)
            {
                var args = new MenuResultEventArgs(System.IO.Directory.Exists(paths[0])
                    ? ContextMenuResult.CommandFolderRename : ContextMenuResult.CommandFileRename);
                MenuResult?.Invoke(this, args);
                return result;
            }

            if (result != ContextMenuResult.Cancel)
            {
                var args = new MenuResultEventArgs(result);
                MenuResult?.Invoke(this, args);
                if (args.Cancel) return ContextMenuResult.Cancel;
            }
            return result;
        }

        public class MenuResultEventArgs : EventArgs
        {
            public MenuResultEventArgs(ContextMenuResult result) => Result = result;

            public ContextMenuResult Result { get; }

            public bool Cancel { get; set; }
        }
    }
}
