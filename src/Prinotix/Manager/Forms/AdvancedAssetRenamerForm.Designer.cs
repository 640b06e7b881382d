using System.ComponentModel;
using System.Windows.Forms;

namespace Prinotix.Manager.Forms
{
	partial class AdvancedAssetRenamerForm
	{
		/// <summary>
		///  Required designer variable.
		/// </summary>
		private IContainer components = null;

		/// <summary>
		///  Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}

			base.Dispose(disposing);
		}

		/// <summary>
		///  Required method for Designer support - do not modify
		///  the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			Text = "Advanced Asset Renamer";
		}
	}
}
