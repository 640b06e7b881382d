using System;
using System.Windows.Forms;

namespace Prinotix.Manager
{
    public class TabChangeEventArgs : EventArgs
    {
        public FormCategory NewCategory { get; private set; }
        public FormCategory PrevCategory { get; private set; }

        /// <summary>
        /// PrevCategory defaults to Unknown when there was no earlier tab.
        /// </summary>
        public TabChangeEventArgs(FormCategory newCategory, FormCategory prevCategory = FormCategory.Unknown)
        {
            NewCategory = newCategory;
            PrevCategory = prevCategory;
        }
    }
}
