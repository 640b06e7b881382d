/*
 * Hosts a PlaceObjectsPanel in a fixed-size tool window, restores and saves the window position
 * through an ini file, and forwards the panel's settings changes to its own subscribers. Load
 * wires the panel, theme and mouse handlers, removing each one before adding it so a repeated Load
 * doesn't attach it twice, and initializes the panel only once. FormClosing drops the theme
 * subscription, marks the panel as closing, stops painting and writes the position back.
 * InitializeHidden lets callers run the load path without showing the window.
 */
using Prinotix.Drawing;
using Prinotix.Extensions;
using Prinotix.Forms;
using Prinotix.Forms.VisualStyles;
using Prinotix.Manager.Localization.Properties;
using Prinotix.Settings;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Prinotix.Manager.Forms
{
    using Prinotix.Manager.Localization.Properties;
    public partial class ObjectPlaceDialogForm : MetroForm
    {
        /// <summary>
        /// Passed to the panel's Init and used on close to store the window position.
        /// </summary>
        private readonly string _iniFile;
        private const string SECTION_NAME = "NodePlaceOptions";
        /// <summary>
        /// Load can run more than once (InitializeHidden calls OnLoad directly), so this keeps the
        /// panel's Init to a single call.
        /// </summary>
        private bool _panelInitialized;

        #region Events

        public event EventHandler<PlaceObjectsPanel.SettingsEventArgs> SettingsChanged;

        #endregion

        #region Init

        public ObjectPlaceDialogForm(string iniFile)
        {
            this.InitializeComponent();
            this.ApplyLocalization();
            this.ShowIcon = false;

            _iniFile = iniFile;

            // The handler wiring below is skipped in the designer.
            if (DesignMode)
                return;

            this.PanelPlaceObjects.AutoScaleMode = this.AutoScaleMode;

            this.Load += ObjectPlaceDialogForm_Load;
            this.FormClosing += ObjectPlaceDialogForm_FormClosing;
        }

        private void ApplyLocalization()
        {
            this.Text = Resources.PlaceDialog_Title;
            this.groupBoxPaint.Text = Resources.PlaceDialog_PlaceOptionsGroup;
        }

        #endregion

        #region Events

        private void ObjectPlaceDialogForm_Load(object sender, EventArgs e)
        {
            this.PanelPlaceObjects.MouseLeave -= Control_MouseLeave;
            this.PanelPlaceObjects.MouseLeave += Control_MouseLeave;

            ColorTheme.SetColor(this, false);

            if (!_panelInitialized)
            {
                this.PanelPlaceObjects.Init(_iniFile, false, false);
                _panelInitialized = true;
            }

            // Falls back to (396, 105) when no position has been stored yet.
            this.Location = this.PanelPlaceObjects.GetIniSetting(
                PlaceObjectsPanel.Settings.ObjectPlacePos,
                new Point(396, 105));

            // Gives the panel a background 10 steps off the settings panel color so it stands
            // apart from the form.
            var backColor = Colors.GetOffsetColor(ThemeColors.SettingsPanelColor, -10);
            ColorTheme.SetBackColor(this.PanelPlaceObjects, backColor);

            this.PanelPlaceObjects.SettingsChanged -= PlaceObjectsPanel_SettingsChanged;
            this.PanelPlaceObjects.SettingsChanged += PlaceObjectsPanel_SettingsChanged;

            ColorTheme.ThemeChanged -= ColorTheme_ThemeChanged;
            ColorTheme.ThemeChanged += ColorTheme_ThemeChanged;
        }

        private void ColorTheme_ThemeChanged(object sender, EventArgs e)
        {
            ColorTheme.SetColor(this, false);
        }

        private void Control_MouseLeave(object sender, EventArgs e)
        {
            this.OnMouseLeave(e);
        }

        private void PlaceObjectsPanel_SettingsChanged(object sender, PlaceObjectsPanel.SettingsEventArgs e)
        {
            // Forwards only while the form and panel are live, so changes raised during closing,
            // such as unchecking ButtonStopPaint, never reach subscribers.
            if (SettingsChanged != null && !IsDisposed && !Disposing && !this.PanelPlaceObjects.IsClosing)
                this.SettingsChanged(this, e);
        }

        private void ObjectPlaceDialogForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            ColorTheme.ThemeChanged -= ColorTheme_ThemeChanged;

            // Set before ButtonStopPaint is unchecked so any SettingsChanged that unchecking
            // raises is dropped by the guard in PlaceObjectsPanel_SettingsChanged.
            this.PanelPlaceObjects.IsClosing = true;

            this.PanelPlaceObjects.ButtonStopPaint.Checked = false;
            this.PanelPlaceObjects.StartTimer.Stop();

            // Stored under the NodePlaceOptions section with the ObjectPlacePos key.
            IniSettings.SetIniSetting(_iniFile, SECTION_NAME, 
                "ObjectPlacePos", 
                this.Location, false);
        }

        #endregion

        #region Functions

        public PlaceObjectsPanel.Settings UpdatePlaceOnOption()
        {
            return this.PanelPlaceObjects.UpdatePlaceOnOption();
        }

        public void InitializeHidden()
        {
            // Reading Handle forces the window handle to be created, so the load logic can run
            // without the form ever being shown.
            var h = this.Handle;
            this.OnLoad(EventArgs.Empty);
            this.ShowInTaskbar = false;
        }

        #endregion

        #region Properties

        public System.Windows.Forms.Timer StartTimer => this.PanelPlaceObjects.StartTimer;

        public System.Windows.Forms.CheckBox ButtonStopPaint => this.PanelPlaceObjects.ButtonStopPaint;

        public System.Windows.Forms.Button ButtonSelectSurfaces => this.PanelPlaceObjects.ButtonSelectSurfaces;

        public System.Windows.Forms.Button ButtonSelectNodes => this.PanelPlaceObjects.ButtonSelectNodes;

        public bool IsMouseOver
        {
            get
            {
                // Converts the screen cursor position to client coordinates before testing it
                // against the client area.
                var mousePosInForm = PointToClient(Cursor.Position);
                return this.ClientRectangle.Contains(mousePosInForm);
            }
        }

        #endregion
    }
}
