namespace Prinotix.Manager.Forms {
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    using System.Windows.Forms.Design;

    /// <summary> ToolStripControlHost for Label. </summary>
    [DesignerCategory( "code" ), ToolStripItemDesignerAvailability( ToolStripItemDesignerAvailability.ToolStrip | ToolStripItemDesignerAvailability.StatusStrip )]
    public sealed class ToolStripStatus : ToolStripControlHost {
        /// <summary> The Label. </summary>
        private readonly Label _label;

        /// <summary> Initializes a new instance of the class. </summary>
        public ToolStripStatus () : base( CreateControlInstance() ) {
            // Fixed-size item so the width set in Owner_SizeChanged sticks; with AutoSize the
            // strip would resize it to its content.
            this.AutoSize   = false;
            this.Overflow   = ToolStripItemOverflow.Never;
            this.Size       = new Size( 200,  20 );
            // Overflow Never keeps the label on the strip when space runs short instead of moving
            // it to the overflow menu.
            this.Dock       = DockStyle.Fill;
            this._label     = new Label {
                                            Dock      = DockStyle.Fill,
                                            AutoSize  = false,
                                            TextAlign = ContentAlignment.MiddleCenter,
                                            AutoEllipsis = true
                                        };
            // The label fills the hosted panel, so the panel only supplies the background while
            // the label draws centred text cut with an ellipsis.
            this.StatusPanel.Controls.Add( this._label );
        }

        /// <summary> Gets the handle. </summary>
        /// <value> The handle. </value>
        public new IntPtr Handle {
            // Hides the base Handle and returns the label's handle, or zero while the label is not
            // yet assigned.
            get {
                if (this._label == null)
                    return IntPtr.Zero;

                return this._label.Handle;
            }
        }

        /// <summary> Gets or sets the text associated with this control. </summary>
        /// <value> The text associated with this control. </value>
        public new string Text {
            get => this._label.Text;
            set => this._label.Text = value;
        }

        /// <summary> Gets the status panel. </summary>
        /// <value> The status panel. </value>
        private Panel StatusPanel => this.Control as Panel;

        /// <summary> Called when [parent background color changed]. </summary>
        /// <param name="e"> The <see cref="System.EventArgs" /> instance containing the event data. </param>
        protected override void OnParentBackColorChanged ( EventArgs e ) {
            base.OnParentBackColorChanged( e );

            ToolStrip parent = this.Owner;

            // Colours are copied to both panel and label because the hosted controls do not pick
            // up the strip's colours on their own.
            if (parent is {IsDisposed: false} ) {
                this.StatusPanel.BackColor = parent.BackColor;
                this._label.BackColor      = parent.BackColor;
            }
        }

        /// <summary> Called when [parent fore color changed]. </summary>
        /// <param name="e"> The <see cref="System.EventArgs" /> instance containing the event data. </param>
        protected override void OnParentForeColorChanged ( EventArgs e ) {
            base.OnParentForeColorChanged( e );

            ToolStrip parent = this.Owner;

            if (parent is {IsDisposed: false} ) {
                this.StatusPanel.ForeColor = parent.ForeColor;
                this._label.ForeColor      = parent.ForeColor;
            }
        }

        /// <summary> Called when [owner changed]. </summary>
        /// <param name="e"> The <see cref="System.EventArgs" /> instance containing the event data. </param>
        protected override void OnOwnerChanged ( EventArgs e ) {
            base.OnOwnerChanged( e );

            ToolStrip parent = this.Owner;

            // Handlers are attached on every owner change and never detached, so moving the item
            // between strips leaves the old strip still calling it.
            if (parent != null) {
                parent.VisibleChanged   += this.Owner_SizeChanged;
                parent.Resize           += this.Owner_SizeChanged;
                parent.LayoutCompleted  += this.Owner_SizeChanged;
            }
        }

        /// <summary> Fits the width to the space left by the owner's other items. </summary>
        /// <param name="sender"> The sender. </param>
        /// <param name="e"> The e. </param>
        private void Owner_SizeChanged ( object sender, EventArgs e ) {
            ToolStrip parent = this.Owner;

            if (parent is {IsDisposed: false} ) {
                // Width is the owner's width minus each other visible item's text and image width
                // plus 8; e.g. a 600 px strip with one 80 px text item leaves 512 px.
                int width = parent.Width;

                foreach (ToolStripItem item in parent.Items) {
                    if (item != this && item.Visible) {
                        int itemWidth = 0;

                        // Only text and image widths are measured, so separators or items without
                        // text or image still count 8 px each.
                        if (item.DisplayStyle == ToolStripItemDisplayStyle.ImageAndText || item.DisplayStyle == ToolStripItemDisplayStyle.Text) {
                            if (!string.IsNullOrWhiteSpace( item.Text ))
                                itemWidth = TextRenderer.MeasureText( item.Text, item.Font ).Width;
                        }

                        if (item.Image != null) {
                            if (item.DisplayStyle == ToolStripItemDisplayStyle.ImageAndText || item.DisplayStyle == ToolStripItemDisplayStyle.Image)
                                itemWidth += item.Image.Width;
                        }

                        width -= itemWidth + 8; // Margin + Padding
                    }
                }

                // A negative result is possible when the other items are wider than the strip.
                this.Width = width;
            }
        }

        /// <summary> Creates the control instance. </summary>
        /// <returns> Containing the control instance. </returns>
        private static Control CreateControlInstance () {
            // The panel is created before the constructor body runs because the base constructor
            // needs the hosted control.
            Panel panel = new Panel{ AutoSize = false, Height =  16, Dock = DockStyle.Fill };

            return panel;
        }
    }
}
