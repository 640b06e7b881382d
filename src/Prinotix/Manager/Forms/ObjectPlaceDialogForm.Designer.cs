using Prinotix.Forms;
using Prinotix.Forms.VisualStyles;
using System.ComponentModel;
using System.Windows.Forms;

namespace Prinotix.Manager.Forms
{
    partial class ObjectPlaceDialogForm
    {
        /// <summary>
        /// Kreitimo dizaino reikalingas kintamasis.
        /// </summary>
        private IContainer components = null;

        /// <summary> 
        /// Išvalyti visus naudojamus resursus.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Metodas skirtas Dizainerio palaikymui - nemodifikuokite 
        /// šio metodo turinio redaktoriumi.
        /// </summary>
        private void InitializeComponent()
        {
            this.groupBoxPaint = new Prinotix.Forms.GroupBox();
            this.PanelPlaceObjects = new PlaceObjectsPanel();
            this.groupBoxPaint.SuspendLayout();
            this.SuspendLayout();
            // 
            // HeaderPanel
            // 
            this.HeaderPanel.Location = new System.Drawing.Point(3, 3);
            this.HeaderPanel.Size = new System.Drawing.Size(598, 0);
            this.HeaderPanel.Visible = false;
            // 
            // groupBoxPaint
            // 
            this.groupBoxPaint.Controls.Add(this.PanelPlaceObjects);
            this.groupBoxPaint.Dock = DockStyle.Fill;
            this.groupBoxPaint.FlatStyle = FlatStyle.Flat;
            this.groupBoxPaint.Location = new System.Drawing.Point(3, 3);
            this.groupBoxPaint.Name = "groupBoxPaint";
            this.groupBoxPaint.Padding = new Padding(2);
            this.groupBoxPaint.Size = new System.Drawing.Size(598, 127);
            this.groupBoxPaint.TabIndex = 6;
            this.groupBoxPaint.TabStop = false;
            this.groupBoxPaint.Text = "Place options:";
            // 
            // PanelPlaceObjects
            // 
            this.PanelPlaceObjects.Dock = DockStyle.Fill;
            this.PanelPlaceObjects.Location = new System.Drawing.Point(2, 15);
            this.PanelPlaceObjects.Name = "PanelPlaceObjects";
            this.PanelPlaceObjects.Padding = new Padding(5, 3, 3, 3);
            this.PanelPlaceObjects.Size = new System.Drawing.Size(594, 110);
            this.PanelPlaceObjects.TabIndex = 14;
            // 
            // ObjectPlaceDialogForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.AutoSize = true;
            this.ClientSize = new System.Drawing.Size(604, 133);
            this.Controls.Add(this.groupBoxPaint);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ObjectPlaceDialogForm";
            this.Padding = new Padding(3);
            this.StartPosition = FormStartPosition.Manual;
            this.Text = "Object Place&Paint ";
            this.Controls.SetChildIndex(this.HeaderPanel, 0);
            this.Controls.SetChildIndex(this.groupBoxPaint, 0);
            this.groupBoxPaint.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        private Prinotix.Forms.GroupBox groupBoxPaint;
        private PlaceObjectsPanel PanelPlaceObjects;
    }
}
