using Prinotix.Extensions;

using System;



using System.Drawing.Drawing2D;

using System.Drawing.Text;



using Prinotix.Forms.VisualStyles;



using System.Windows.Forms;

using Control = System.Windows.Forms.Control;



using Prinotix.Forms.ShellControls;



namespace Prinotix.Forms

{
    /// <summary>

    /// Event args of a click on a crumb element

    /// </summary>

    public class CrumbClickEventArgs : EventArgs

    {

        /// <summary>

        /// The associated element

        /// </summary>

        public CrumbElement Element { get; private set; }



        /// <summary>

        /// Indicates if the node name was clicked

        /// </summary>

        public bool Click { get; }



        /// <summary>

        /// Indicates if arrow has been clicked down

        /// </summary>

        public bool ArrowClick { get; }



        /// <summary>

        /// Checked stage after MouseDown event <br /><br />

        /// 

        /// !CheckedAfter => auto checked without override<br />

        /// CheckedAfter => indeterminate state<br />

        /// CheckedAfter && !Checked => unchecked

        /// </summary>

        public bool CheckedAfter 

        { 

            get; set; 

        }



        /// <summary>
        /// Only CrumbElement creates these, after its pressed state has been set.
        /// </summary>
        internal CrumbClickEventArgs(CrumbElement crumb, bool click, bool arrowClick)

        {

            this.Element = crumb;

            this.Click = click;

            this.ArrowClick = arrowClick;

        }

    }

}
