using System;

namespace VelroRen.Core.Services
{
    // The events the plug-in's progress window (DatabaseUpdateProgress) listens to while a catalogue is updated.
    public static partial class Updater
    {
        /// <summary>Raised, with the service as sender, before a catalogue's structure is updated.</summary>
        public static event EventHandler BeginUpdateDatabase;

        /// <summary>Raised, with the service as sender, once the update ended (whether or not it succeeded).</summary>
        public static event EventHandler EndUpdateDatabase;
    }
}
