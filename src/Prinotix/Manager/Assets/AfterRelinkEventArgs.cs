namespace Prinotix.Manager.Assets {
    using System;
    using System.Windows.Forms;

    /// <summary> An AfterRelink event data justed after a dependence has been updated. </summary>
    /// <seealso cref="EventArgs" />
    public class AfterRelinkEventArgs : EventArgs {
        /// <summary> Initializes a new instance of the <see cref="AfterRelinkEventArgs" /> class. </summary>
        /// <param name="maxFile"> The maximum file data. </param>
        /// <param name="fullRefresh"> If true, full refresh. </param>
        /// <param name="initializeControl"> The control to initialize. </param>
        public AfterRelinkEventArgs ( MaxFile maxFile, bool fullRefresh, Control initializeControl ) :
            this( maxFile, fullRefresh ) {
            // Only this overload sets InitializeControl; the others leave it null.
            this.InitializeControl = initializeControl;
        }

        /// <summary> Initializes a new instance of the <see cref="AfterRelinkEventArgs" /> class. </summary>
        /// <param name="maxFile"> The maximum file data. </param>
        /// <param name="fullRefresh"> If true, full refresh. </param>
        /// <param name="oldDependencesFilenames">
        /// List of full pathnames of the old
        /// dependences files.
        /// </param>
        public AfterRelinkEventArgs ( MaxFile maxFile, bool fullRefresh, string[] oldDependencesFilenames ) :
            this( maxFile, fullRefresh ) {
            // OldDependentFilenames stays null unless this overload is used, so readers should
            // handle null.
            this.OldDependentFilenames = oldDependencesFilenames;
        }

        /// <summary> Initializes a new instance of the <see cref="AfterRelinkEventArgs" /> class. </summary>
        /// <param name="maxFile"> The maximum file data. </param>
        /// <param name="fullRefresh"> If true, full refresh. </param>
        public AfterRelinkEventArgs ( MaxFile maxFile, bool fullRefresh ) {
            // Every overload ends here, so MaxFile and FullRefresh are always set, though MaxFile
            // may be null.
            this.MaxFile     = maxFile;
            this.FullRefresh = fullRefresh;
        }

        /// <summary> Gets the maximum file. </summary>
        /// <value> The maximum file. </value>
        public MaxFile MaxFile { get; private set; }

        /// <summary> Gets a value indicating whether [full refresh]. </summary>
        /// <value> True if [full refresh], false if not. </value>
        public bool FullRefresh { get; private set; }

        /// <summary> Gets the filenames of the old dependences. </summary>
        /// <value> List of old dependences. </value>
        public string[] OldDependentFilenames { get; private set; }

        /// <summary> Gets the control to initialize. </summary>
        /// <value> The control to initialize. </value>
        public Control InitializeControl { get; private set; }
    }
}
