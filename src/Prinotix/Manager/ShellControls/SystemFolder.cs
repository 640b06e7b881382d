/*
 * Defines a sealed, serializable folder node that adds nothing to FolderBase except constructors.
 * Its empty, shell-object and path constructors each pass straight to the base. Deserialization
 * starts from the empty base state, and the base Deserialize call restores the rest.
 */
using Microsoft.WindowsAPICodePack.Shell;
using Prinotix.Extensions;
using Prinotix.Forms;
using System.Windows.Forms;
using System;
using System.Security;
using static Prinotix.Forms.WinApi.Shell32;
using Prinotix.Forms.Extensions;
using Prinotix.IO;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace Prinotix.Manager.ShellControls
{
    [Serializable]
    public sealed class SystemFolder : FolderBase, ISystemFolder
    {
        public SystemFolder() { }
        public SystemFolder(ShellObject shell) : base(shell) { }
        public SystemFolder(string path) : base(path) { }

        /// <summary>
        /// Deserialization constructor; it requires the serialization formatter permission and
        /// restores state through the base Deserialize call.
        /// </summary>
        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        private SystemFolder(SerializationInfo serializationInfo, StreamingContext streamingContext) : base()
        {
            Deserialize(serializationInfo, streamingContext);
        }
    }
}
