namespace Prinotix.Manager.Forms {
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    /// <inheritdoc />
    public class ItemPreviewForm : Prinotix.Forms.MetroForm {
        private IContainer components;

        /// <summary>
        /// Initializes a new instance of the <see cref="ItemPreviewForm" /> class.
        /// </summary>
        /// <param name="defaultImage">The default image.</param>
        /// <param name="newImage">The new image.</param>
        public ItemPreviewForm ( Image defaultImage, Image newImage ) {
            this.InitializeComponent();
            this.Text                          = Prinotix.Manager.Localization.Properties.Resources.ItemPreview_Title;
            this.buttonDefaultPreview.Text = this.buttonNewPreview.Text = Prinotix.Manager.Localization.Properties.Resources.ItemPreview_UseAsPreview;
            this.buttonCancel.Text             = Prinotix.Manager.Localization.Properties.Resources.Common_Cancel;
            this.ShowIcon                      = false;
            this.FormBorderStyle               = FormBorderStyle.FixedSingle;
            this.AcceptButton                  = this.buttonDefaultPreview;
            this.CancelButton                  = this.buttonCancel;
            this.ControlBox                    = false;

            this.pictureBoxDefaultPreview.Image = defaultImage;
            this.pictureBoxNewPreview.Image     = newImage;

            Prinotix.Forms.VisualStyles.ColorTheme.SetColor( this, false );

            this.buttonDefaultPreview.Click += this.ButtonClick;
            this.buttonNewPreview.Click     += this.ButtonClick;
            this.buttonCancel.Click         += this.ButtonClick;
        }

        private void ButtonClick ( object sender, System.EventArgs e ) {
            this.Close();
        }

        protected override void Dispose ( bool disposing ) {
            if (disposing && this.components != null)
                this.components.Dispose();

            base.Dispose( disposing );
        }

        private void InitializeComponent () {
            this.pictureBoxDefaultPreview = new PictureBox();
            this.pictureBoxNewPreview     = new PictureBox();
            this.buttonDefaultPreview     = new Prinotix.Forms.Button();
            this.buttonNewPreview         = new Prinotix.Forms.Button();
            this.buttonCancel             = new Prinotix.Forms.Button();
            ( (System.ComponentModel.ISupportInitialize)( this.pictureBoxDefaultPreview ) ).BeginInit();
            ( (System.ComponentModel.ISupportInitialize)( this.pictureBoxNewPreview ) ).BeginInit();
            this.SuspendLayout();

            this.pictureBoxDefaultPreview.ImageLocation = "";
            this.pictureBoxDefaultPreview.Location      = new Point( 12, 44 );
            this.pictureBoxDefaultPreview.Name          = "pictureBoxDefaultPreview";
            this.pictureBoxDefaultPreview.Size          = new Size( 256, 256 );
            this.pictureBoxDefaultPreview.SizeMode      = PictureBoxSizeMode.Zoom;
            this.pictureBoxDefaultPreview.TabIndex      = 0;
            this.pictureBoxDefaultPreview.TabStop       = false;

            this.pictureBoxNewPreview.Location = new Point( 288, 44 );
            this.pictureBoxNewPreview.Name     = "pictureBoxNewPreview";
            this.pictureBoxNewPreview.Size     = new Size( 256, 256 );
            this.pictureBoxNewPreview.SizeMode = PictureBoxSizeMode.Zoom;
            this.pictureBoxNewPreview.TabIndex = 1;
            this.pictureBoxNewPreview.TabStop  = false;

            this.buttonDefaultPreview.DialogResult             = DialogResult.Yes;
            this.buttonDefaultPreview.FlatAppearance.BorderColor = Color.Gray;
            this.buttonDefaultPreview.Location                   = new Point( 12, 306 );
            this.buttonDefaultPreview.Name                       = "buttonDefaultPreview";
            this.buttonDefaultPreview.Size                       = new Size( 256, 33 );
            this.buttonDefaultPreview.TabIndex                   = 2;
            this.buttonDefaultPreview.Text                       = "Use as preview";
            this.buttonDefaultPreview.UseVisualStyleBackColor    = true;

            this.buttonNewPreview.DialogResult             = DialogResult.No;
            this.buttonNewPreview.FlatAppearance.BorderColor = Color.Gray;
            this.buttonNewPreview.Location                   = new Point( 288, 306 );
            this.buttonNewPreview.Name                       = "buttonNewPreview";
            this.buttonNewPreview.Size                       = new Size( 256, 33 );
            this.buttonNewPreview.TabIndex                   = 3;
            this.buttonNewPreview.Text                       = "Use as preview";
            this.buttonNewPreview.UseVisualStyleBackColor    = true;

            this.buttonCancel.DialogResult             = DialogResult.Cancel;
            this.buttonCancel.FlatAppearance.BorderColor = Color.Gray;
            this.buttonCancel.Location                   = new Point( 12, 347 );
            this.buttonCancel.Name                       = "buttonCancel";
            this.buttonCancel.Size                       = new Size( 532, 33 );
            this.buttonCancel.TabIndex                   = 4;
            this.buttonCancel.Text                       = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor    = true;

            this.AutoScaleDimensions = new SizeF( 6F, 13F );
            this.AutoScaleMode       = AutoScaleMode.Font;
            this.ClientSize          = new Size( 554, 390 );
            this.ControlBox          = false;
            this.Controls.Add( this.buttonCancel );
            this.Controls.Add( this.buttonNewPreview );
            this.Controls.Add( this.buttonDefaultPreview );
            this.Controls.Add( this.pictureBoxNewPreview );
            this.Controls.Add( this.pictureBoxDefaultPreview );
            this.Icon        = null;
            this.Name        = "ItemPreviewForm";
            this.ShowIcon    = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text        = "Default Preview";
            ( (System.ComponentModel.ISupportInitialize)( this.pictureBoxDefaultPreview ) ).EndInit();
            ( (System.ComponentModel.ISupportInitialize)( this.pictureBoxNewPreview ) ).EndInit();
            this.ResumeLayout( false );
        }

        private PictureBox pictureBoxDefaultPreview;

        private PictureBox pictureBoxNewPreview;

        private Prinotix.Forms.Button buttonDefaultPreview;

        private Prinotix.Forms.Button buttonNewPreview;

        private Prinotix.Forms.Button buttonCancel;
    }
}
