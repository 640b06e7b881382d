using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Prinotix.Configuration;

namespace Prinotix.Manager.Forms
{
    public partial struct InterfaceElement
    {
        /// <summary>Whether the entry starts a program (an executable file) rather than running a script or command.</summary>
        public bool IsProgramm => !string.IsNullOrWhiteSpace(Path) && Path.EndsWith(".exe", StringComparison.OrdinalIgnoreCase);
    }

    public partial class UserCustomizeInterface
    {
        /// <summary>The entry that the key runs; an empty entry when no entry has that shortcut.</summary>
        public InterfaceElement GetInterfaceElement(Keys key)
        {
            return key == Keys.None ? default : InterfaceElements.FirstOrDefault(element => element.Shortcut.Key == key);
        }

        /// <summary>The programs among the entries, for the "open with" shortcuts.</summary>
        public IEnumerable<Programm> AllProgramms => InterfaceElements.Where(element => element.IsProgramm)
            .Select(element => new Programm { Path = element.Path, DisplayText = element.DisplayText, Icon = element.Icon, Element = element });
    }
}
