namespace Prinotix.Manager.Assets {
    using System;

    /// <summary>   Current maximum file change event data. </summary>
    /// <seealso cref="EventArgs" />
    public class CurrentMaxFileChangeArgs : EventArgs {
        /// <summary>   Initializes a new instance of the <see cref="CurrentMaxFileChangeArgs" /> class. </summary>
        /// <param name="maxFile">  The maximum file. </param>
        /// <param name="newValue"> true to new value. </param>
        public CurrentMaxFileChangeArgs ( MaxFile maxFile, bool newValue ) {
            // Plain holder; both values are fixed after construction.
            this.MaxFile  = maxFile;
            this.NewValue = newValue;
        }

        /// <summary>   Gets the maximum file. </summary>
        /// <value> The maximum file. </value>
        public MaxFile MaxFile { get; private set; }

        /// <summary>   Gets a value indicating whether the new value. </summary>
        /// <value> true if new value, false if not. </value>
        public bool NewValue { get; private set; }
    }
}
