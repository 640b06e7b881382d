using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Prinotix.Forms.Extensions;
using Prinotix.Forms.VisualStyles;

namespace Prinotix.Forms
{
    /// <summary>
    /// The base of the program's windows and dialogs: the theme's colours, and a header strip at the
    /// top (HeaderPanel) that holds the header menu, shows the title in TitleFont when DisplayTitle is
    /// set and the window draws no title bar of its own, and moves the window when dragged. It tells when loading is over (BeforeLoad) and when it was first shown
    /// (OnAfterCompleteShow).
    /// </summary>
    public class MetroForm : Form
    {
        private bool _displayTitle = true;
        private Font _titleFont;
        private bool _useDarkTheme;
        private HeaderMenu _headerMenu;

        /// <summary>
        /// Raised once, after the form was shown for the first time and its shown handlers ran.
        /// </summary>
        public event EventHandler OnAfterCompleteShow;

        public MetroForm()
        {
            _useDarkTheme = ColorTheme.UseDarkTheme;
            BackColor = ColorTheme.BackColor;
            ForeColor = ColorTheme.ForeColor;

            HeaderPanel = new HeaderPanel
            {
                Name = "HeaderPanel",
                Dock = DockStyle.Top,
                BackColor = ColorTheme.BackColor,
                ForeColor = ColorTheme.ForeColor
            };
            Controls.Add(HeaderPanel);
        }

        /// <summary>
        /// The menu bar of the header; made on first use. A new one replaces the old.
        /// </summary>
        [Browsable(false)]
        public HeaderMenu HeaderMenu
        {
            get => _headerMenu ??= new HeaderMenu(this);
            set
            {
                if (_headerMenu != null && _headerMenu != value)
                    _headerMenu.Remove();
                _headerMenu = value;
            }
        }

        [Browsable(false)]
        public HeaderPanel HeaderPanel { get; }

        /// <summary>
        /// Whether the header shows the form's title.
        /// </summary>
        [DefaultValue(true)]
        public bool DisplayTitle
        {
            get => _displayTitle;
            set
            {
                _displayTitle = value;
                RedrawHeader();
            }
        }

        /// <summary>
        /// Font of the title in the header; null uses the form's font.
        /// </summary>
        public Font TitleFont
        {
            get => _titleFont;
            set
            {
                _titleFont = value;
                RedrawHeader();
            }
        }

        /// <summary>
        /// The theme this window is drawn in; its header takes the theme's colours.
        /// </summary>
        [DefaultValue(true)]
        public virtual bool UseDarkTheme
        {
            get => _useDarkTheme;
            set
            {
                _useDarkTheme = value;
                HeaderPanel.ForeColor = ColorTheme.ForeColor;
                RedrawHeader();
            }
        }

        /// <summary>
        /// True until the form has finished loading.
        /// </summary>
        [Browsable(false)]
        public bool BeforeLoad { get; private set; } = true;

        /// <summary>
        /// True while the window is being dragged by its header.
        /// </summary>
        [Browsable(false)]
        public bool IsDragHeader { get; internal set; }

        public void HideHeaderPanel()
        {
            HeaderPanel.Visible = false;
        }

        public void RedrawHeader()
        {
            // Base-class events can arrive while the Form constructor runs, before the header exists.
            HeaderPanel?.UpdateTitle(this);
            HeaderPanel?.Invalidate();
        }

        /// <summary>
        /// Runs the action on the form's thread (see ControlExtensions.InvokeIfNeeded).
        /// </summary>
        public void InvokeIfNeeded(Action action) => ControlExtensions.InvokeIfNeeded(this, action);

        public T InvokeIfNeeded<T>(Func<T> function) => ControlExtensions.InvokeIfNeeded(this, function);

        /// <summary>
        /// A drag by the header ends as a title-bar move does.
        /// </summary>
        internal void OnHeaderDragEnd()
        {
            OnResizeEnd(EventArgs.Empty);
        }

        protected override void OnStyleChanged(EventArgs e)
        {
            base.OnStyleChanged(e);
            RedrawHeader();
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            RedrawHeader();
        }

        /// <summary>
        /// The header stays docked before the window's own controls (docking goes from the last control to the
        /// first), so a control that fills the window starts below it instead of under it.
        /// </summary>
        protected override void OnControlAdded(ControlEventArgs e)
        {
            base.OnControlAdded(e);
            if (HeaderPanel != null && e.Control != HeaderPanel && Controls.Contains(HeaderPanel))
                Controls.SetChildIndex(HeaderPanel, Controls.Count - 1);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            BeforeLoad = false;
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // A form closed while it loads has no window left to queue on.
            if (!IsHandleCreated) return;
            // Queued, so it runs after every Shown handler and the first paint.
            BeginInvoke(new Action(() =>
            {
                var handler = OnAfterCompleteShow;
                OnAfterCompleteShow = null;
                handler?.Invoke(this, EventArgs.Empty);
            }));
        }
    }
}
