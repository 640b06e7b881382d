/*
 * A borderless progress window whose bar moves on a timer, not on real progress. When it is shown,
 * it grows to fit the wrapped text of the info label, then starts a background task that sets the
 * bar once per second through BeginInvoke. Closing the form cancels that task through the shared
 * cancellation source, which the task disposes and clears when it ends.
 */
using Prinotix.Forms.VisualStyles;
using Prinotix.Resources.Properties;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Resources = Prinotix.Manager.Localization.Properties.Resources;

namespace Prinotix.Manager.Controls
{
    using Prinotix.Resources.Properties;
    using Resources = Prinotix.Manager.Localization.Properties.Resources;
    /// <summary>
    /// The public fields let callers adjust the window before showing it, for example by setting
    /// the LabelInfo text that ExpandFormForMessage later measures.
    /// </summary>
    public class ProgressBarForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Null until the form is first shown, and set back to null by the task once its loop ends.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        private global::System.ComponentModel.IContainer components = null;
        public ProgressBar ProgressBar;
        public Prinotix.Forms.Button ButtonCancel;
        public Label LabelInfo;
        private Panel panel1;

        public ProgressBarForm()
        {
            this.InitializeComponent();
            this.Icon = ResourceImages.logo_20x20_white;
            // Runs in the constructor, so text a caller sets on LabelInfo afterwards replaces the
            // localized default message.
            this.ApplyLocalization();
            ColorTheme.SetColor(this, false);
        }

        void ApplyLocalization()
        {
            this.Text = Resources.ProgressBar_Title;
            this.ButtonCancel.Text = Resources.Common_Cancel;
            this.LabelInfo.Text = Resources.ProgressBar_DefaultMessage;
        }

        protected override void OnShown(EventArgs e)
        {
            // The form is enlarged before base.OnShown raises Shown, so Shown handlers see the
            // final size.
            this.ExpandFormForMessage();
            base.OnShown(e);
            StartProgressBarUpdate();
        }

        private void StartProgressBarUpdate()
        {
            _cancellationTokenSource = new CancellationTokenSource();
            var token = _cancellationTokenSource.Token;

            // The token is also passed to Task.Run, so a task cancelled before it starts does not
            // run its delegate.
            Task.Run(() =>
            {
                try
                {
                    UpdateProgressBar(token);
                }
                catch (OperationCanceledException)
                {
                    // Ignore cancellation exception on purpose.
                }
                finally
                {
                    _cancellationTokenSource.Dispose();
                    _cancellationTokenSource = null;
                }

            }, token);
        }

        /// <summary>
        /// The bar does not track real progress. It counts 0 to 100 at one step per second, so a
        /// cycle takes about 101 seconds, and then starts again until cancelled.
        /// </summary>
        private void UpdateProgressBar(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                for (int i = 0; i <= 100; i++)
                {
                    // Throwing leaves both loops at once; StartProgressBarUpdate catches the
                    // exception.
                    if (token.IsCancellationRequested)
                        token.ThrowIfCancellationRequested();

                    // Returns once the form is disposed, without waiting for the token.
                    if (this.Disposing || this.IsDisposed)
                        return;

                    // A for loop shares one variable across iterations, so this copy gives each
                    // queued update its own value instead of whatever i holds when the action
                    // runs.
                    int progressValue = i;
                    try
                    {
                        // Runs on the worker thread, so the value is marshalled to the UI thread.
                        // Failures after the handle is gone are ignored.
                        this.BeginInvoke(new Action(() =>
                        {
                            // The queued action can run after disposal has begun, so it checks
                            // again before it touches the bar.
                            if (!this.IsDisposed)
                                ProgressBar.Value = progressValue;
                        }));
                    }
                    catch
                    {
                        // Ignore
                    }

                    Thread.Sleep(1000);
                }
            }
        }


        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // The loop sees the cancellation within one sleep, up to 1 second. Updates already
            // queued with BeginInvoke may still run.
            _cancellationTokenSource?.Cancel();
            base.OnFormClosing(e);
        }

        private void ExpandFormForMessage()
        {
            if (string.IsNullOrWhiteSpace(LabelInfo.Text))
                return;

            // This leaves the label's left offset as a margin on both sides. For example, a client
            // width of 462 and a label left of 4 give 454.
            int availableWidth = ClientSize.Width - LabelInfo.Left * 2;
            // Falls back to 300 px when the label's offset leaves no width.
            if (availableWidth <= 0) availableWidth = 300;

            // With WordBreak and an unbounded height, the measured height is that of the text
            // wrapped to the available width.
            int textHeight = TextRenderer.MeasureText(
                LabelInfo.Text,
                LabelInfo.Font,
                new System.Drawing.Size(availableWidth, int.MaxValue),
                TextFormatFlags.WordBreak
            ).Height + LabelInfo.Padding.Vertical;

            // The label's vertical padding (2 + 2) is included. For example, text measuring 39 px
            // makes the form 43 px taller.
            if (textHeight > 0)
                Height += textHeight;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The panel at the top holds the bar and the button docked to the right, and the label
        /// fills the space below it. The label is added before the panel, so the panel takes its
        /// docked space first.
        /// </summary>
        private void InitializeComponent()
        {
            this.ProgressBar = new ProgressBar();
            this.ButtonCancel = new Prinotix.Forms.Button();
            this.LabelInfo = new Label();
            this.panel1 = new Panel();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // ProgressBar
            // 
            this.ProgressBar.Dock = DockStyle.Fill;
            this.ProgressBar.Location = new System.Drawing.Point(0, 6);
            this.ProgressBar.Name = "ProgressBar";
            this.ProgressBar.Size = new System.Drawing.Size(454, 20);
            this.ProgressBar.TabIndex = 1;
            // 
            // ButtonCancel
            // 
            this.ButtonCancel.Dock = DockStyle.Right;
            this.ButtonCancel.FlatAppearance.BorderColor = System.Drawing.Color.Gray;
            this.ButtonCancel.Location = new System.Drawing.Point(394, 6);
            this.ButtonCancel.Name = "ButtonCancel";
            this.ButtonCancel.Size = new System.Drawing.Size(60, 20);
            this.ButtonCancel.TabIndex = 2;
            this.ButtonCancel.Text = "Cancel";
            this.ButtonCancel.UseVisualStyleBackColor = true;
            // 
            // LabelInfo
            // 
            this.LabelInfo.Dock = DockStyle.Fill;
            this.LabelInfo.Location = new System.Drawing.Point(4, 30);
            this.LabelInfo.Name = "LabelInfo";
            this.LabelInfo.Padding = new Padding(0, 2, 0, 2);
            this.LabelInfo.Size = new System.Drawing.Size(454, 3);
            this.LabelInfo.TabIndex = 3;
            this.LabelInfo.Text = "Updating database... \r\nIt’s usually faster, but if you have a large database, it could take 10 to 20 minutes. \r\nPlease hang tight and do not close the application or interrupt the process.";
            this.LabelInfo.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.ButtonCancel);
            this.panel1.Controls.Add(this.ProgressBar);
            this.panel1.Dock = DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(4, 4);
            this.panel1.MinimumSize = new System.Drawing.Size(0, 26);
            this.panel1.Name = "panel1";
            this.panel1.Padding = new Padding(0, 6, 0, 0);
            this.panel1.Size = new System.Drawing.Size(454, 26);
            this.panel1.TabIndex = 4;
            // 
            // ProgressBarForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(462, 37);
            this.ControlBox = false;
            this.Controls.Add(this.LabelInfo);
            this.Controls.Add(this.panel1);
            this.FormBorderStyle = FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ProgressBarForm";
            this.Padding = new Padding(4);
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Progress";
            panel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
