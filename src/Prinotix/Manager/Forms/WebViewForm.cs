/*
 * Shows a web page in a dialog using WebView2, with a close button centred in a bottom panel. The
 * browser core starts only after the form is shown, then navigates to the given URL. Navigation
 * and new-window requests go to subscriber callbacks, and a true result cancels or handles them.
 * Closing disposes the browser and deletes its user data folder in the temp directory.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;

namespace Prinotix.Manager.Forms
{
	public class WebViewForm : Prinotix.Forms.MetroForm
	{ 
		private readonly string url; 
		
		public event Func<string, bool> NavigationStarting;
		public event Func<string, bool> NewWindowRequested;
		
		public WebViewForm(string url)
		{
			this.url = url;
			InitializeComponent();
			// Runs after InitializeComponent so the localized text replaces the designer's
			// "CLOSE".
			buttonClose.Text = Localization.Properties.Resources.Common_Close.ToUpper();
			// Must follow InitializeComponent, which sets CreationProperties to null; every
			// instance uses this same temp path.
			webBrowser.CreationProperties = new CoreWebView2CreationProperties
			{
				UserDataFolder = Path.Combine(Path.GetTempPath(), "web-prinotix")
			};
 
			this.Shown += WebViewForm_Shown;
			this.FormClosed += WebViewForm_FormClosed;
			this.PanelClose.SizeChanged += (sender, e) =>
			{
				// For the designer sizes, (506-98)/2=204 and (40-30)/2=5 give the button its
				// design-time location.
				buttonClose.Location = new Point((PanelClose.Width - buttonClose.Width) / 2, (PanelClose.Height - buttonClose.Height) / 2);
			};
		}
		
		public void HideCloseButton()
		{
			PanelClose.Hide();
		}
		
		private void WebViewForm_Shown(object sender, EventArgs e)
		{
			// The handler is attached before initialization starts so the completion event is not
			// missed.
			webBrowser.CoreWebView2InitializationCompleted += WebView_CoreWebView2InitializationCompleted;
			webBrowser.EnsureCoreWebView2Async();
		}
		
		private void WebView_CoreWebView2InitializationCompleted(object sender, CoreWebView2InitializationCompletedEventArgs e)
		{
			if (e.InitializationException != null)
			{
				// Report error from WebView initialization
				Console.WriteLine(e.InitializationException);
			}
			else
			{
				if (webBrowser.CoreWebView2 != null)
				{
					webBrowser.CoreWebView2.Settings.AreDevToolsEnabled = false; 
					webBrowser.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;
					webBrowser.CoreWebView2.Navigate(url);
					webBrowser.CoreWebView2.NavigationStarting += WebBrowser_NavigationStarting;
					webBrowser.CoreWebView2.NewWindowRequested += CoreWebView2_NewWindowRequested;
				}
			}
			
			PanelClose.Focus();
		}
		
		private void CoreWebView2_NewWindowRequested(object sender, CoreWebView2NewWindowRequestedEventArgs e)
		{ 
			if (NewWindowRequested != null)
			{
				// With several subscribers, only the last one's return value is used.
				e.Handled = NewWindowRequested(e.Uri);
			}
		}

		private void WebBrowser_NavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e)
		{
			if (NavigationStarting != null)
			{
				// Returning true stops the navigation to that URI.
				e.Cancel = NavigationStarting(e.Uri);
			}
		}

		private void WebViewForm_FormClosed(object sender, FormClosedEventArgs e)
		{
			if (webBrowser != null)
			{
				// Subscribing before Dispose lets the folder be removed once the browser has
				// released it.
				webBrowser.Disposed += WebBrowser_Disposed;
			}
			
			webBrowser?.Dispose();		
		}
		
		private void WebBrowser_Disposed(object sender, EventArgs e)
		{
			try
			{
				var userDataFolder = webBrowser?.CreationProperties?.UserDataFolder;
				if (userDataFolder != null && Directory.Exists(userDataFolder))
				{
					Directory.Delete(userDataFolder, true);
					
				}
			}
			catch (Exception)
			{
				
			}
		}
		 
		private void buttonClose_Click(object sender, EventArgs e)
		{
			this.Close();
		}
		
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		
		private void InitializeComponent()
		{
			webBrowser = new Microsoft.Web.WebView2.WinForms.WebView2();
			PanelClose = new System.Windows.Forms.Panel();
			buttonClose = new Prinotix.Forms.Button();
			((System.ComponentModel.ISupportInitialize)webBrowser).BeginInit();
			PanelClose.SuspendLayout();
			SuspendLayout();
			HeaderPanel.Location = new Point(0, 4);
			HeaderPanel.Size = new Size(506, 0);
			webBrowser.AllowExternalDrop = true;
			webBrowser.CreationProperties = null;
			webBrowser.DefaultBackgroundColor = Color.White;
			webBrowser.Dock = DockStyle.Fill;
			webBrowser.Location = new Point(0, 4);
			webBrowser.Name = "webBrowser";
			webBrowser.Size = new Size(506, 344);
			webBrowser.TabIndex = 1;
			webBrowser.ZoomFactor = 1D;
			PanelClose.Controls.Add(buttonClose);
			PanelClose.Dock = DockStyle.Bottom;
			PanelClose.Location = new Point(0, 348);
			PanelClose.Name = "PanelClose";
			PanelClose.Size = new Size(506, 40);
			PanelClose.TabIndex = 2;
			buttonClose.DialogResult = DialogResult.Cancel;
			buttonClose.Location = new Point(204, 5);
			buttonClose.Name = "buttonClose";
			buttonClose.Size = new Size(98, 30);
			buttonClose.TabIndex = 0;
			buttonClose.Text = "CLOSE";
			buttonClose.UseVisualStyleBackColor = true;
			buttonClose.Click += buttonClose_Click;
			AutoScaleDimensions = new SizeF(6F, 13F);
			AutoScaleMode = AutoScaleMode.Font;
			CancelButton = buttonClose;
			ClientSize = new Size(506, 388);
			Controls.Add(webBrowser);
			Controls.Add(PanelClose);
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "WebViewForm";
			ShowIcon = false;
			ShowInTaskbar = false;
			SizeGripStyle = SizeGripStyle.Hide;
			StartPosition = FormStartPosition.CenterParent;
			Text = "  ";
			Controls.SetChildIndex(PanelClose, 0);
			Controls.SetChildIndex(HeaderPanel, 0);
			Controls.SetChildIndex(webBrowser, 0);
			((System.ComponentModel.ISupportInitialize)webBrowser).EndInit();
			PanelClose.ResumeLayout(false);
			ResumeLayout(false);
		}
        private System.ComponentModel.IContainer components;
        private Microsoft.Web.WebView2.WinForms.WebView2 webBrowser;
		public System.Windows.Forms.Panel PanelClose;
		private Prinotix.Forms.Button buttonClose;
	}
}
