using System;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace Prinotix.Manager.Forms
{
    /// <summary>What a custom interface entry is and where it shows (the main window's tool strips and menus).</summary>
    [Flags]
    public enum Customize
    {
        None = 0,
        /// <summary>Runs the script file of <see cref="InterfaceElement.Path"/>.</summary>
        Path = 1 << 0,
        /// <summary>Runs the main window's command <see cref="InterfaceElement.CommandName"/>.</summary>
        Command = 1 << 1,
        Menus = 1 << 2,
        Button = 1 << 3,
        CommandLine = 1 << 4
    }

    /// <summary>A keyboard shortcut of a custom interface entry.</summary>
    [Serializable]
    public struct InterfaceShortcut
    {
        [XmlElement]
        public Keys Key;
    }

    public partial struct InterfaceElement
    {
        [XmlElement]
        public Customize CustomizeType;

        /// <summary>The command a command entry runs (a value of the main window's command names).</summary>
        [XmlIgnore]
        public Enum CommandName;

        [XmlElement]
        public InterfaceShortcut Shortcut;
    }
}
