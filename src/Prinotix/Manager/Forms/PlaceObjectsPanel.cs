/*
 * Presents the object-placement options as a settings panel and keeps every option in step with an
 * INI section named NodePlaceOptions, writing each user change back and raising SettingsChanged so
 * other listeners can react. Init must run first: it stores the INI path, writes default modes
 * when the file is missing, fills the combo boxes and calls InitControls, which loads the stored
 * values into the controls. Handlers save only while IsLoaded is true, so values pushed in during
 * loading are not written back. UpdateSettings lets a caller reload one control after the INI
 * changed elsewhere, and IsClosing silences both reloads and events.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Prinotix.MaxLayers;
using Prinotix.Classes.Extensions;
using Prinotix.Manager.Localization;
using Prinotix.Resources;
using Prinotix.Settings;

namespace Prinotix.Manager.Forms
{
    public class PlaceObjectsPanel : UserControl
    {
        /// <summary>
        /// Set once InitControls has loaded every stored value; before that the change handlers
        /// only update the UI and never write to the INI file.
        /// </summary>
        private bool _isLoaded;

        /// <summary>
        /// Reads false while the panel is disabled as well as before loading, so disabling the
        /// panel also stops handlers from saving.
        /// </summary>
        private bool IsLoaded
        {
            get => (_isLoaded && Enabled);
            set => _isLoaded = value;
        }

        /// <summary>
        /// Set from outside the panel; while true, OnSettingsChanged raises nothing and
        /// UpdatePlaceOnOption skips its reload.
        /// </summary>
        internal bool IsClosing;

        //We need the file to set and load settings
        private string _iniFile;
        /// <summary>
        /// Every key read or written by this panel lives in this one section of _iniFile.
        /// </summary>
        private const string SECTION_NAME = "NodePlaceOptions";

        private System.ComponentModel.IContainer components;
        public Prinotix.Forms.CheckBox ButtonStopPaint;
        public Prinotix.Forms.Button ButtonSelectSurfaces;
        public System.Windows.Forms.Timer StartTimer;
        private Prinotix.Forms.Label labelPlaceOn;
        private Prinotix.Forms.ToolTipAdvanced toolTip1;
        private Prinotix.Forms.Label labelClone;
        private Prinotix.Forms.ComboBoxEx comboBoxClone;
        private Prinotix.Forms.CheckBox CheckBoxSmartAlign;
        private Prinotix.Forms.Label labelPlaceMode;
        private Prinotix.Forms.ComboBoxEx comboBoxPlaceMode;
        private Prinotix.Forms.GroupBox groupBoxSpacing;
        private Prinotix.Forms.FlatNumericUpDown numericUpDownSpacing;
        private Prinotix.Forms.CheckBox checkBoxAutoSpacing;
        private Prinotix.Forms.CheckBox checkBoxPaintOnPainted;
        private Prinotix.Forms.GroupBox groupBoxAlignMode;
        private Prinotix.Forms.Label labelAlignMode;
        public Prinotix.Forms.Button ButtonSelectNodes;
        private Prinotix.Forms.ComboBoxEx comboBoxPaintOn;
        private Prinotix.Forms.CheckBox checkBoxDisplayAsBox;

        #region Events

        /// <summary>
        /// Event for other forms to listen to
        /// </summary>
        public event EventHandler<SettingsEventArgs> SettingsChanged;
        /// <summary>
        /// Shown only when Init is called with hideButtons set; the designer starts it hidden.
        /// </summary>
        private Panel panelPivotAlign;
        public Prinotix.Forms.CheckBox OverwritePivot;
        public Panel ScrollPanel;
        public Prinotix.Forms.Button ButtonPivotAlign;

        /// <summary>
        /// Class for the EventHandler
        /// </summary>
        public class SettingsEventArgs : EventArgs
        {
            /// <summary>
            /// Carries the Settings member whose value just changed, so a listener can pass it
            /// straight to UpdateSettings on another panel.
            /// </summary>
            public SettingsEventArgs(Settings changed) => Changed = changed;

            public Settings Changed { get; }
        }
        #endregion
        #region Enums

        /// <summary>
        /// The combo boxes map SelectedIndex straight to these enums by casting, so item order in
        /// Init must match member order here.
        /// </summary>
        public enum CloneType
        {
            Instance,
            Copy
        }

        /// <summary>
        /// The Description texts are shown through GetLocalizedDescription in Init; index 0,
        /// Default, is the entry Init can disable.
        /// </summary>
        public enum NodePlaceMode
        {
            [Description("Default")]
            Default,
            [Description("By Mouse Click")]
            MouseClick,
            [Description("Use 3Ds Max Paint Settings")]
            MaxPaintSettings
        }

        public enum PlaceOnOption
        {
            HomeGrid,
            Selection,
            AllSceneObjects
        }

        /// <summary>
        /// The first three members share their names with the enum types above, so the keys
        /// UpdateSettings reads match the keys the enum overload of SaveSetting writes.
        /// </summary>
        public enum Settings
        {
            CloneType,
            NodePlaceMode,
            PlaceOnOption,
            SmartAlign,
            AutoSpacing,
            Spacing,
            PaintOnPainted,
            ObjectPlacePos,
            HomeGridAlways,
            DisplayAsBox,
            OverwritePivot,
            PivotMode,
            ActivePivot,
            ActivePivotTitle
        }

        #endregion

        public PlaceObjectsPanel()
        {
            InitializeComponent();
            // Runs after InitializeComponent so the localized strings replace the designer's fixed
            // English text.
            this.ApplyLocalization();
            this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            this.SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            this.UpdateStyles();

            this.numericUpDownSpacing.BindToTarget();
            // Each locale change reapplies the texts, which also resets the align label and
            // tooltip to the "to Normal" string.
            global::Prinotix.Manager.Localization.Properties.Resources.LocaleChanged += (s, e) => this.ApplyLocalization();
        }

        private void ApplyLocalization()
        {
            this.groupBoxAlignMode.Text = global::Prinotix.Manager.Localization.Properties.Resources.PlaceDialog_AlignModeGroup;
            this.labelAlignMode.Text = global::Prinotix.Manager.Localization.Properties.Resources.PlaceDialog_AlignToNormal;
            this.toolTip1.SetToolTip(this.CheckBoxSmartAlign, global::Prinotix.Manager.Localization.Properties.Resources.PlaceDialog_AlignToNormal);

            this.groupBoxSpacing.Text = global::Prinotix.Manager.Localization.Properties.Resources.PlaceDialog_SpacingGroup;
            this.checkBoxAutoSpacing.Text = global::Prinotix.Manager.Localization.Properties.Resources.PlaceDialog_Auto;
            this.checkBoxPaintOnPainted.Text = global::Prinotix.Manager.Localization.Properties.Resources.PlaceDialog_PaintOnPaintedObjects;

            this.toolTip1.SetToolTip(this.ButtonSelectSurfaces, global::Prinotix.Manager.Localization.Properties.Resources.PlaceDialog_PickSurfacesTooltip);
            this.labelPlaceMode.Text = global::Prinotix.Manager.Localization.Properties.Resources.PlaceDialog_PlaceModeGroup;
            this.toolTip1.SetToolTip(this.ButtonStopPaint, global::Prinotix.Manager.Localization.Properties.Resources.Common_Start);
            this.labelClone.Text = global::Prinotix.Manager.Localization.Properties.Resources.PlaceDialog_CloneLabel;
            this.labelPlaceOn.Text = global::Prinotix.Manager.Localization.Properties.Resources.PlaceDialog_PlaceOnLabel;
            this.checkBoxDisplayAsBox.Text = global::Prinotix.Manager.Localization.Properties.Resources.PlaceDialog_DisplayAsBox;
            this.OverwritePivot.Text = global::Prinotix.Manager.Localization.Properties.Resources.PlaceDialog_OverridePivot;
            this.toolTip1.SetToolTip(this.ButtonSelectNodes, global::Prinotix.Manager.Localization.Properties.Resources.PlaceDialog_PaintObjectsTooltip);
        }

        /// <summary>
        /// Called only from Init, after the combo items exist; setting SelectedIndex on an empty
        /// combo box would throw.
        /// </summary>
        private void InitControls()
        {
            //attach events
            foreach (var c in this.Controls)
            {
                ((Control)c).MouseLeave += Control_MouseLeave;
            }

            // Attached before the stored values are loaded so the enable and disable rules in the
            // handlers run once for the loaded state, while IsLoaded is still false and nothing is
            // saved.
            comboBoxPaintOn.SelectedIndexChanged += ComboBoxPaintOn_SelectedIndexChanged;
            comboBoxPlaceMode.SelectedIndexChanged += ComboBoxPlaceMode_SelectedIndexChanged;
            comboBoxClone.SelectedIndexChanged += ComboBoxClone_SelectedIndexChanged;

            // If polyboost isn't properly initialized we override its setting.
            if (Maxscript.ExecuteBooleanMaxscriptQuery("PolyBoost == undefined or not isProperty PolyBoost #ToolToggle"))
            {
                // Writes MouseClick before loading, so the GetSetting call below selects it; with
                // the combo disabled, its handler never saves a different mode.
                SaveSetting(NodePlaceMode.MouseClick);
                comboBoxPlaceMode.Enabled = false;
            }

            // Clone is loaded before place mode on purpose: when the stored mode is
            // MaxPaintSettings, the place-mode handler then disables the clone box and forces
            // Instance without that choice being saved.
            GetSetting<CloneType>(comboBoxClone);
            GetSetting<PlaceOnOption>(comboBoxPaintOn);
            GetSetting<NodePlaceMode>(comboBoxPlaceMode);

            CheckBoxSmartAlign.Checked = GetIniSetting<bool>(Settings.SmartAlign, false);
            checkBoxAutoSpacing.Checked = GetIniSetting<bool>(Settings.AutoSpacing, true);
            // The spacing control's range is 0 to 1000000, so a stored value outside that range
            // would make this assignment throw.
            numericUpDownSpacing.Value = GetIniSetting(Settings.Spacing, 100m);
            checkBoxPaintOnPainted.Checked = GetIniSetting<bool>(Settings.PaintOnPainted, false);
            checkBoxDisplayAsBox.Checked = GetIniSetting<bool>(Settings.DisplayAsBox, false);
            OverwritePivot.Checked = GetIniSetting<bool>(Settings.OverwritePivot, false);
            // Attached only after the stored value is set, because this handler, unlike the
            // others, does not check IsLoaded.
            OverwritePivot.CheckedChanged += PivotOverwrite_CheckedChanged;

            // From here on, every control change is saved and reported.
            IsLoaded = true;
        }

        /// <summary>
        /// Saves the override flag under the OverwritePivot key.
        /// </summary>
        private void PivotOverwrite_CheckedChanged(object sender, EventArgs e)
        {
            SaveSetting(sender as CheckBox, Settings.OverwritePivot);
        }
        /// <summary>
        /// Reset settings if ini doesnt exist.
        /// </summary>
        private void SaveIni()
        {
            // Each call writes under the enum type's name, giving the keys CloneType,
            // PlaceOnOption and NodePlaceMode.
            SaveSetting(CloneType.Instance);
            SaveSetting(PlaceOnOption.HomeGrid);
            SaveSetting(NodePlaceMode.MouseClick);
        }

        /// <summary>
        /// Gets the current Index for an EnumComboBox from the Ini File.
        /// </summary>
        /// <typeparam name="TEnum">Enum type <see cref="Enum"/></typeparam>
        /// <param name="control">The control to set the value to</param>
        internal void GetSetting<TEnum>(Prinotix.Forms.ComboBoxEx control) where TEnum : struct, Enum
        {
            // The type name is the INI key, so this reads the same entry the single-argument
            // SaveSetting writes.
            Type enumType = typeof(TEnum);

            // On a failed parse, for example an empty or misspelled value, the out variable holds
            // default(TEnum), the member with value 0: Instance, HomeGrid or Default. That value
            // is written back so the file holds a valid entry.
            if (!Enum.TryParse(//Get the ini setting from the file and try and parse it to the enum index
                                IniSettings.GetIniSetting(_iniFile, SECTION_NAME, enumType.Name, ""),
                                out TEnum result))
            {
                //if the ini value cant be parsed the ini setting doest exist or is corrupt so we reset it
                SaveSetting(result);

            }

            // Boxing and unboxing to int turns the enum into its index; this works only because
            // these enums use int and the combo items are in member order.
            control.SelectedIndex = (int)(object)result;
        }

        /// <summary>
        /// Get a value from the hidden file.
        /// </summary>
        /// <param name="key">the ini key</param>
        /// <param name="defaultValue">the default value in case of corruption</param>
        /// <returns>T</returns>
        internal T GetIniSetting<T>(Settings key, T defaultValue) where T : struct
        {
            // The Settings member name is the key, for example Settings.Spacing reads the Spacing
            // entry.
            var strKey = key.ToString();

            // Checks for ini file and entry
            if (!IniSettings.HasIniSetting(_iniFile, SECTION_NAME, strKey))
            {
                // A missing entry is created with the default, so the default is both stored and
                // returned on first use.
                IniSettings.SetIniSetting(_iniFile, SECTION_NAME, strKey, defaultValue);
            }
            else
            {
                // An existing entry is read and converted to T, with the default passed along for
                // the conversion.
                defaultValue = IniSettings.GetIniSettingType(_iniFile, SECTION_NAME, strKey, defaultValue);
            }

            return defaultValue;
        }

        /// <summary>
        /// Get a string from the hidden file.
        /// </summary>
        /// <param name="key">the ini key</param>
        /// <param name="defaultValue">the default value in case of corruption</param>
        /// <returns>string</returns>
        public string GetIniSetting(Settings key, string defaultValue)
        {
            // Same rule as the generic version: a missing key is created with the default, and an
            // existing key is read.
            var strKey = key.ToString();

            //Checks for ini file and entry
            if (!IniSettings.HasIniSetting(_iniFile, SECTION_NAME, strKey))
            {
                IniSettings.SetIniSetting(_iniFile, SECTION_NAME, strKey, defaultValue);
            }
            else
            {
                defaultValue = IniSettings.GetIniSettingType(_iniFile, SECTION_NAME, strKey, defaultValue);
            }

            return defaultValue;
        }

        /// <summary>
        /// Set a setting string
        /// </summary>
        /// <param name="key">the ini key</param>
        /// <param name="newValue">the value to set</param>
        public void SaveSetting<Tkey>(Tkey key, string newValue) where Tkey : struct
        {
            // Writes the key as the member name of key, not its type name as the enum overload
            // does.
            IniSettings.SetIniSetting(_iniFile, SECTION_NAME, key.ToString(), newValue);
        }


        /// <summary>
        /// Set an enum setting
        /// </summary>
        /// <param name="val">the value to set</param>
        private void SaveSetting<TEnum>(TEnum val) where TEnum : struct
        {
            // The key is the enum type's name, not the value's name: saving
            // NodePlaceMode.MaxPaintSettings writes MaxPaintSettings under the key NodePlaceMode.
            var enumType = typeof(TEnum);
            IniSettings.SetIniSetting(_iniFile, SECTION_NAME, enumType.Name, val);
        }

        /// <summary>
        /// Set a setting in the ini file
        /// </summary>
        /// <typeparam name="TEnum">generic .Net enum</typeparam>
        /// <param name="sender">The calling control</param>
        /// <param name="key">the ini key</param>
        private void SaveSetting<TEnum>(Control sender, TEnum key) where TEnum : struct
        {
            // Only check boxes and numeric up-downs are stored; any other control, or a null
            // sender from a failed "as" cast, writes nothing.
            if (sender is CheckBox check)
            {
                //if a checkbox trigger is clicked save value in ini file
                IniSettings.SetIniSetting(_iniFile, SECTION_NAME, key.ToString(), check.Checked);
                return;
            }

            //if a numericUpDown trigger is clicked save value in ini file
            if (sender is NumericUpDown nud)
            {
                IniSettings.SetIniSetting(_iniFile, SECTION_NAME, key.ToString(), nud.Value);
            }
        }


        /// <summary>
        /// Reloads the place-on choice from the INI file and returns the Settings member it refers
        /// to, even when the reload is skipped because the panel is closing.
        /// </summary>
        public Settings UpdatePlaceOnOption()
        {
            if (IsClosing) return Settings.PlaceOnOption;

            GetSetting<PlaceOnOption>(comboBoxPaintOn);

            return Settings.PlaceOnOption;
        }

        /// <summary>
        /// Update the enum control settings to the latest values from the ini file 
        /// </summary>
        /// <param name="iniFile"></param>
        public void Init(string iniFile,bool hideButtons = false, bool allowDefault = true)
        {
            // Tick length in milliseconds for StartTimer.
            StartTimer.Interval = 50;

            // Must be set before anything reads or writes settings, since every INI call uses this
            // path.
            _iniFile = iniFile;

            // With no file yet, the three enum modes are written first so the combo boxes have
            // entries to load.
            if (!File.Exists(_iniFile))
            {
                SaveIni();
            }

            // Order must follow PlaceOnOption: HomeGrid, Selection, AllSceneObjects.
            comboBoxPaintOn.Items.AddRange(new object[] { global::Prinotix.Manager.Localization.Properties.Resources.PlaceDialog_HomeGridOnly,
                                                           global::Prinotix.Manager.Localization.Properties.Resources.PlaceDialog_SelectedObjects,
                                                           global::Prinotix.Manager.Localization.Properties.Resources.PlaceDialog_SceneObjects });
            comboBoxPlaceMode.Items.AddRange(new object[] { NodePlaceMode.Default.GetLocalizedDescription(),
                                                            NodePlaceMode.MouseClick.GetLocalizedDescription(),
                                                            NodePlaceMode.MaxPaintSettings.GetLocalizedDescription() });

            // Disables index 0, the Default entry, through DisableItem.
            if (!allowDefault)
            {
                comboBoxPlaceMode.DisableItem(0);
            }

            // The enum values themselves are the items, so their display text is the member name.
            comboBoxClone.Items.AddRange(new object[] { CloneType.Instance, CloneType.Copy });

            // Runs after all three combo boxes are filled, because loading sets their
            // SelectedIndex.
            InitControls();

            // Without hideButtons, the paint buttons stay visible and the pivot panel stays
            // hidden.
            if (!hideButtons) return;

            groupBoxAlignMode.Width = comboBoxClone.Width;

            ButtonSelectSurfaces.Hide();
            ButtonSelectNodes.Hide();
            ButtonStopPaint.Hide();

            // Shows the pivot override check box and button where the hidden paint buttons were.
            panelPivotAlign.Visible = true;
        }


        /// <summary>
        /// Updates the current control based on the setting changed
        /// </summary>
        /// <param name="changedType"></param>
        public void UpdateSettings(Settings changedType)
        {
            // Each case reloads one control from the INI file. If the value differs, the control's
            // handler fires, saves the same value back and raises SettingsChanged again. If the
            // value is equal, no change event fires, so two panels sharing one file do not
            // ping-pong.
            switch (changedType)
            {
                case Settings.CloneType:
                    GetSetting<CloneType>(comboBoxClone);
                    break;
                case Settings.NodePlaceMode:
                    GetSetting<NodePlaceMode>(comboBoxPlaceMode);
                    break;
                case Settings.PlaceOnOption:
                    GetSetting<PlaceOnOption>(comboBoxPaintOn);
                    break;
                case Settings.SmartAlign:
                    CheckBoxSmartAlign.Checked = GetIniSetting(changedType, false);
                    break;
                case Settings.AutoSpacing:
                    checkBoxAutoSpacing.Checked = GetIniSetting(changedType, true);
                    break;
                case Settings.Spacing:
                    numericUpDownSpacing.Value = GetIniSetting(changedType, 100m);
                    break;
                case Settings.DisplayAsBox:
                    checkBoxDisplayAsBox.Checked = GetIniSetting(changedType, false);
                    break;
                case Settings.PaintOnPainted:
                    checkBoxPaintOnPainted.Checked = GetIniSetting(changedType, false);
                    break;
                case Settings.OverwritePivot:
                    OverwritePivot.Checked = GetIniSetting(changedType, false);
                    break;
                // Accepted but left alone, since no control on this panel shows it.
                case Settings.ObjectPlacePos:
                    break;
                // HomeGridAlways, PivotMode, ActivePivot and ActivePivotTitle have no control here
                // and land in this branch.
                default:
                    throw new ArgumentOutOfRangeException(nameof(changedType), changedType, null);
            }

        }

        #region Events

        /// <summary>
        /// Raised only while the panel is alive and not closing, so listeners are not called while
        /// it is being torn down.
        /// </summary>
        private void OnSettingsChanged(Settings changedType)
        {
            if (SettingsChanged != null && !IsDisposed && !Disposing && !IsClosing)
            {
                SettingsChanged(this, new SettingsEventArgs(changedType));
            }
        }

        /// <summary>
        /// Updates when the enum Index changes
        /// </summary>
        private void ComboBoxClone_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Skipped while the clone box is disabled, which is what stops the forced Instance in
            // MaxPaintSettings mode from overwriting the stored choice.
            if (comboBoxClone.Enabled && IsLoaded)
            {
                SaveSetting((CloneType)comboBoxClone.SelectedIndex);
                OnSettingsChanged(Settings.CloneType);
            }
        }

        /// <summary>
        /// Updates when the enum Index changes
        /// </summary>
        private void ComboBoxPlaceMode_SelectedIndexChanged(object sender, EventArgs e)
        {

            // The index is the mode, because the items were added in NodePlaceMode order.
            NodePlaceMode nodeMode = (NodePlaceMode)comboBoxPlaceMode.SelectedIndex;
            switch (nodeMode)
            {
                case NodePlaceMode.MaxPaintSettings:

                    // Disabling comes before changing the index so that
                    // ComboBoxClone_SelectedIndexChanged, seeing the box disabled, does not save
                    // Instance.
                    comboBoxClone.Enabled = false; //Disable clone in max mode
                    comboBoxClone.Text = CloneType.Instance.ToString();//Set the controls text only
                    comboBoxClone.SelectedIndex = (int)CloneType.Instance; //Select index so new CloneType is instance
                    break;

                case NodePlaceMode.Default:
                    comboBoxClone.Enabled = false;
                    break;

                // Reached only for MouseClick: once loaded, the stored clone choice is restored
                // and the box is enabled again.
                default:
                    if (IsLoaded)
                    {
                        GetSetting<CloneType>(comboBoxClone); //Get the new Ini setting
                        comboBoxClone.Enabled = true; //Enable clone
                    }
                    break;
            }

            // Place-on and paint-on-painted are usable in every mode except Default.
            checkBoxPaintOnPainted.Enabled = comboBoxPaintOn.Enabled = nodeMode != NodePlaceMode.Default;

            // Assuming HasAnyEnum matches any of the listed values, MouseClick is the only mode
            // that enables the smart-align toggle.
            CheckBoxSmartAlign.Enabled = labelAlignMode.Enabled = !nodeMode.HasAnyEnum(NodePlaceMode.MaxPaintSettings, NodePlaceMode.Default);

            // Skipped during load and while the combo is disabled, as after the MaxScript query in
            // InitControls.
            if (comboBoxPlaceMode.Enabled && IsLoaded)SaveSetting(nodeMode); //save the index if enabled


            // By the same reading, spacing is enabled only in MaxPaintSettings, since it excludes
            // MouseClick and Default.
            groupBoxSpacing.Enabled = !nodeMode.HasAnyEnum(NodePlaceMode.MouseClick, NodePlaceMode.Default);

            comboBoxPlaceMode.DroppedDown = false; //attempt to fix blank tooltip popup

            // Raised even during load, while nothing is saved.
            OnSettingsChanged(Settings.NodePlaceMode);//trigger event to close form if open
        }

        /// <summary>
        /// Updates when the enum Index changes
        /// </summary>
        private void ComboBoxPaintOn_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The index maps to PlaceOnOption because of the item order set in Init.
            var paintOnMode = (PlaceOnOption)comboBoxPaintOn.SelectedIndex;

            if (comboBoxPaintOn.Enabled && IsLoaded) SaveSetting(paintOnMode); //save the index if enabled //Save new value only if user changed

            // The surface picker only makes sense for the Selection option and is disabled for the
            // other two.
            ButtonSelectSurfaces.Enabled = paintOnMode == PlaceOnOption.Selection; //enable populate button if pick nodes selected

            comboBoxPaintOn.DroppedDown = false; //attempt to fix blank tooltip popup

            OnSettingsChanged(Settings.PlaceOnOption);//trigger event to close form if open
        }

        /// <summary>
        /// Updates the image and text first, then saves and reports the smart-align flag.
        /// </summary>
        private void CheckBoxAlignMode_CheckedChanged(object sender, EventArgs e)
        {
            var checkBox = (CheckBox)sender;
            UpdateCheckBoxSmartAlign(checkBox);

            var setting = Settings.SmartAlign;

            if (IsLoaded)SaveSetting(sender as CheckBox, setting);

            OnSettingsChanged(setting);//trigger event to close form if open
        }

        /// <summary>
        /// Checked means smart align and unchecked means align to normal; the label and tooltip get
        /// the same text.
        /// </summary>
        private void UpdateCheckBoxSmartAlign(CheckBox checkBox)
        {
            string setLabel;
            if (checkBox.Checked)
            {
                checkBox.BackgroundImage = ImageResources.align_mode_smart;
                setLabel = global::Prinotix.Manager.Localization.Properties.Resources.PlaceDialog_AlignSmart;
            }
            else
            {
                checkBox.BackgroundImage = ImageResources.align_mode_normal;
                setLabel = global::Prinotix.Manager.Localization.Properties.Resources.PlaceDialog_AlignToNormal;
            }

            labelAlignMode.Text = setLabel;
            toolTip1.SetToolTip(checkBox, setLabel);
        }

        /// <summary>
        /// Changes the button appearance based on checkbox state.
        /// </summary>
        private void ButtonStopPaint_CheckedChanged(object sender, EventArgs e)
        {
            // Only changes how the button looks and what it allows; the running state is not saved
            // to the INI file.
            var checkButton = (CheckBox)sender;

            if (checkButton.Checked)
            {
                checkButton.BackgroundImage = ImageResources.stop_play;
                toolTip1.SetToolTip(checkButton, global::Prinotix.Manager.Localization.Properties.Resources.Common_Stop);
            }
            else
            {
                checkButton.BackgroundImage = ImageResources.start_play;
                toolTip1.SetToolTip(checkButton, global::Prinotix.Manager.Localization.Properties.Resources.Common_Start);
            }

            // The node picker stays disabled while painting runs and comes back when the button is
            // unchecked.
            ButtonSelectNodes.Enabled = !checkButton.Checked; //Disable pick button when paint is running
        }

        private void CheckBoxAutoSpacing_CheckedChanged(object sender, EventArgs e)
        {
            // Manual spacing is editable only when auto spacing is off.
            numericUpDownSpacing.Enabled = !checkBoxAutoSpacing.Checked;

            var setting = Settings.AutoSpacing;

            if (IsLoaded)SaveSetting(sender as CheckBox, setting);

            OnSettingsChanged(setting);//trigger event to close form if open
        }

        /// <summary>
        /// Stored through the NumericUpDown branch of SaveSetting, keyed Spacing.
        /// </summary>
        private void NumericUpDownSpacing_ValueChanged(object sender, EventArgs e)
        {
            var setting = Settings.Spacing;

            if (IsLoaded)SaveSetting(sender as NumericUpDown, setting);

            OnSettingsChanged(setting);//trigger event to close form if open
        }

        /// <summary>
        /// Saves and reports the display-as-box flag.
        /// </summary>
        private void checkBoxDisplayAsBox_CheckedChanged(object sender, EventArgs e)
        {
            var setting = Settings.DisplayAsBox;

            if (IsLoaded)SaveSetting(sender as CheckBox, setting);

            OnSettingsChanged(setting);//trigger event to close form if open
        }

        /// <summary>
        /// Saves and reports the paint-on-painted flag.
        /// </summary>
        private void CheckBoxPaintOnPainted_CheckedChanged(object sender, EventArgs e)
        {
            var setting = Settings.PaintOnPainted;

            if (IsLoaded)SaveSetting(sender as CheckBox, setting); //Save new value only if user changed

            OnSettingsChanged(setting);//trigger event to close form if open
        }

        #endregion

        #region Mouse hover

        /// <summary>
        /// Attached in InitControls to the panel's direct children. A child's MouseLeave also fires
        /// when the cursor moves onto a sibling or the parent, so the position is checked before
        /// the leave is passed on.
        /// </summary>
        private void Control_MouseLeave(object sender, EventArgs e)
        {
            CheckMouseLeave();
        }

        /// <summary>
        /// Simple fix for the dock pane to close when the mouse leaves.
        /// Put it an OnLeave method of a parent control 
        /// so that events don't propagate when entering one of its children.
        /// </summary>
        private void CheckMouseLeave()
        {
            // Converts the screen cursor position into this panel's coordinates to compare it with
            // its client area.
            Point cursor = PointToClient(Cursor.Position);
            // The panel's own MouseLeave is raised only when the cursor really is outside it, for
            // example after leaving a child for empty space.
            if (!ClientRectangle.Contains(cursor))
            {
                OnMouseLeave(EventArgs.Empty);
            }
        }

        #endregion

        #region Component Designer generated code

        /// <summary>
        /// components owns toolTip1 and StartTimer, so disposing it releases both with the panel.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout. The panel holds only ScrollPanel, and all other controls sit inside
        /// it or inside its group boxes and pivot panel.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PlaceObjectsPanel));
            this.ButtonSelectNodes = new Prinotix.Forms.Button();
            this.groupBoxAlignMode = new Prinotix.Forms.GroupBox();
            this.labelAlignMode = new Prinotix.Forms.Label();
            this.CheckBoxSmartAlign = new Prinotix.Forms.CheckBox();
            this.groupBoxSpacing = new Prinotix.Forms.GroupBox();
            this.numericUpDownSpacing = new Prinotix.Forms.FlatNumericUpDown();
            this.checkBoxAutoSpacing = new Prinotix.Forms.CheckBox();
            this.checkBoxPaintOnPainted = new Prinotix.Forms.CheckBox();
            this.ButtonSelectSurfaces = new Prinotix.Forms.Button();
            this.labelPlaceMode = new Prinotix.Forms.Label();
            this.comboBoxPlaceMode = new Prinotix.Forms.ComboBoxEx();
            this.ButtonStopPaint = new Prinotix.Forms.CheckBox();
            this.labelClone = new Prinotix.Forms.Label();
            this.comboBoxClone = new Prinotix.Forms.ComboBoxEx();
            this.comboBoxPaintOn = new Prinotix.Forms.ComboBoxEx();
            this.labelPlaceOn = new Prinotix.Forms.Label();
            this.toolTip1 = new Prinotix.Forms.ToolTipAdvanced(this.components);
            this.StartTimer = new System.Windows.Forms.Timer(this.components);
            this.checkBoxDisplayAsBox = new Prinotix.Forms.CheckBox();
            this.panelPivotAlign = new System.Windows.Forms.Panel();
            this.OverwritePivot = new Prinotix.Forms.CheckBox();
            this.ScrollPanel = new System.Windows.Forms.Panel();
            this.ButtonPivotAlign = new Prinotix.Forms.Button();
            this.groupBoxAlignMode.SuspendLayout();
            this.groupBoxSpacing.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownSpacing)).BeginInit();
            this.panelPivotAlign.SuspendLayout();
            this.ScrollPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // ButtonSelectNodes
            // 
            this.ButtonSelectNodes.BackgroundImage = Prinotix.Resources.ImageResources.pick_nodes_from_list;
            this.ButtonSelectNodes.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.ButtonSelectNodes.Location = new System.Drawing.Point(444, 20);
            this.ButtonSelectNodes.Name = "ButtonSelectNodes";
            this.ButtonSelectNodes.Size = new System.Drawing.Size(24, 24);
            this.ButtonSelectNodes.TabIndex = 13;
            this.toolTip1.SetToolTip(this.ButtonSelectNodes, "Paint Objects");
            this.ButtonSelectNodes.UseVisualStyleBackColor = true;
            // 
            // groupBoxAlignMode
            // 
            this.groupBoxAlignMode.Controls.Add(this.labelAlignMode);
            this.groupBoxAlignMode.Controls.Add(this.CheckBoxSmartAlign);
            this.groupBoxAlignMode.Location = new System.Drawing.Point(308, 47);
            this.groupBoxAlignMode.Name = "groupBoxAlignMode";
            this.groupBoxAlignMode.Size = new System.Drawing.Size(129, 42);
            this.groupBoxAlignMode.TabIndex = 2;
            this.groupBoxAlignMode.TabStop = false;
            this.groupBoxAlignMode.Text = "Align Mode:";
            // 
            // labelAlignMode
            // 
            this.labelAlignMode.AutoSize = true;
            this.labelAlignMode.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.labelAlignMode.BorderColor = System.Drawing.Color.Empty;
            this.labelAlignMode.BorderHoverColor = System.Drawing.Color.Empty;
            this.labelAlignMode.Location = new System.Drawing.Point(34, 19);
            this.labelAlignMode.Name = "labelAlignMode";
            this.labelAlignMode.Size = new System.Drawing.Size(81, 13);
            this.labelAlignMode.TabIndex = 11;
            this.labelAlignMode.Text = "Align: to Normal";
            // 
            // CheckBoxSmartAlign
            // 
            this.CheckBoxSmartAlign.Appearance = System.Windows.Forms.Appearance.Button;
            this.CheckBoxSmartAlign.BackgroundImage = Prinotix.Resources.ImageResources.align_mode_smart;
            this.CheckBoxSmartAlign.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.CheckBoxSmartAlign.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.CheckBoxSmartAlign.Location = new System.Drawing.Point(6, 14);
            this.CheckBoxSmartAlign.Name = "CheckBoxSmartAlign";
            this.CheckBoxSmartAlign.Size = new System.Drawing.Size(22, 22);
            this.CheckBoxSmartAlign.TabIndex = 6;
            this.toolTip1.SetToolTip(this.CheckBoxSmartAlign, "Align: to Normal");
            this.CheckBoxSmartAlign.UseVisualStyleBackColor = true;
            this.CheckBoxSmartAlign.CheckedChanged += new System.EventHandler(this.CheckBoxAlignMode_CheckedChanged);
            // 
            // groupBoxSpacing
            // 
            this.groupBoxSpacing.Controls.Add(this.numericUpDownSpacing);
            this.groupBoxSpacing.Controls.Add(this.checkBoxAutoSpacing);
            this.groupBoxSpacing.Location = new System.Drawing.Point(161, 47);
            this.groupBoxSpacing.Name = "groupBoxSpacing";
            this.groupBoxSpacing.Size = new System.Drawing.Size(138, 42);
            this.groupBoxSpacing.TabIndex = 1;
            this.groupBoxSpacing.TabStop = false;
            this.groupBoxSpacing.Text = "Spacing:";
            // 
            // numericUpDownSpacing
            // 
            this.numericUpDownSpacing.DecimalPlaces = 2;
            this.numericUpDownSpacing.Increment = new decimal(new int[] {
            5,
            0,
            0,
            65536});
            this.numericUpDownSpacing.Location = new System.Drawing.Point(72, 17);
            this.numericUpDownSpacing.Maximum = new decimal(new int[] {
            1000000,
            0,
            0,
            0});
            this.numericUpDownSpacing.Name = "numericUpDownSpacing";
            this.numericUpDownSpacing.Size = new System.Drawing.Size(60, 20);
            this.numericUpDownSpacing.TabIndex = 1;
            this.numericUpDownSpacing.ValueChanged += new System.EventHandler(this.NumericUpDownSpacing_ValueChanged);
            // 
            // checkBoxAutoSpacing
            // 
            this.checkBoxAutoSpacing.AutoSize = true;
            this.checkBoxAutoSpacing.Location = new System.Drawing.Point(6, 17);
            this.checkBoxAutoSpacing.Name = "checkBoxAutoSpacing";
            this.checkBoxAutoSpacing.Size = new System.Drawing.Size(43, 18);
            this.checkBoxAutoSpacing.TabIndex = 0;
            this.checkBoxAutoSpacing.Text = "Auto";
            this.checkBoxAutoSpacing.UseVisualStyleBackColor = true;
            this.checkBoxAutoSpacing.CheckedChanged += new System.EventHandler(this.CheckBoxAutoSpacing_CheckedChanged);
            // 
            // checkBoxPaintOnPainted
            // 
            this.checkBoxPaintOnPainted.AutoSize = true;
            this.checkBoxPaintOnPainted.Location = new System.Drawing.Point(8, 70);
            this.checkBoxPaintOnPainted.Name = "checkBoxPaintOnPainted";
            this.checkBoxPaintOnPainted.Size = new System.Drawing.Size(145, 18);
            this.checkBoxPaintOnPainted.TabIndex = 0;
            this.checkBoxPaintOnPainted.Text = "Paint on Painted Objects";
            this.checkBoxPaintOnPainted.UseVisualStyleBackColor = true;
            this.checkBoxPaintOnPainted.CheckedChanged += new System.EventHandler(this.CheckBoxPaintOnPainted_CheckedChanged);
            // 
            // ButtonSelectSurfaces
            // 
            this.ButtonSelectSurfaces.BackgroundImage = Prinotix.Resources.ImageResources.select_objects_by_assets;
            this.ButtonSelectSurfaces.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.ButtonSelectSurfaces.Location = new System.Drawing.Point(131, 20);
            this.ButtonSelectSurfaces.Name = "ButtonSelectSurfaces";
            this.ButtonSelectSurfaces.Size = new System.Drawing.Size(24, 24);
            this.ButtonSelectSurfaces.TabIndex = 11;
            this.toolTip1.SetToolTip(this.ButtonSelectSurfaces, "Pick Surfaces");
            this.ButtonSelectSurfaces.UseVisualStyleBackColor = true;
            // 
            // labelPlaceMode
            // 
            this.labelPlaceMode.AutoSize = true;
            this.labelPlaceMode.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.labelPlaceMode.BorderColor = System.Drawing.Color.Empty;
            this.labelPlaceMode.BorderHoverColor = System.Drawing.Color.Empty;
            this.labelPlaceMode.Location = new System.Drawing.Point(161, 4);
            this.labelPlaceMode.Name = "labelPlaceMode";
            this.labelPlaceMode.Size = new System.Drawing.Size(67, 13);
            this.labelPlaceMode.TabIndex = 10;
            this.labelPlaceMode.Text = "Place Mode:";
            // 
            // comboBoxPlaceMode
            // 
            this.comboBoxPlaceMode.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.comboBoxPlaceMode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxPlaceMode.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.comboBoxPlaceMode.Location = new System.Drawing.Point(161, 21);
            this.comboBoxPlaceMode.Margin = new System.Windows.Forms.Padding(0);
            this.comboBoxPlaceMode.Name = "comboBoxPlaceMode";
            this.comboBoxPlaceMode.Size = new System.Drawing.Size(138, 21);
            this.comboBoxPlaceMode.TabIndex = 9;
            this.comboBoxPlaceMode.TabStop = false;
            // 
            // ButtonStopPaint
            // 
            this.ButtonStopPaint.Appearance = System.Windows.Forms.Appearance.Button;
            this.ButtonStopPaint.BackgroundImage = Prinotix.Resources.ImageResources.start_play;
            this.ButtonStopPaint.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.ButtonStopPaint.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.ButtonStopPaint.Location = new System.Drawing.Point(470, 20);
            this.ButtonStopPaint.Name = "ButtonStopPaint";
            this.ButtonStopPaint.Size = new System.Drawing.Size(24, 24);
            this.ButtonStopPaint.TabIndex = 0;
            this.toolTip1.SetToolTip(this.ButtonStopPaint, "Start");
            this.ButtonStopPaint.UseVisualStyleBackColor = true;
            this.ButtonStopPaint.CheckedChanged += new System.EventHandler(this.ButtonStopPaint_CheckedChanged);
            // 
            // labelClone
            // 
            this.labelClone.AutoSize = true;
            this.labelClone.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.labelClone.BorderColor = System.Drawing.Color.Empty;
            this.labelClone.BorderHoverColor = System.Drawing.Color.Empty;
            this.labelClone.Location = new System.Drawing.Point(308, 4);
            this.labelClone.Name = "labelClone";
            this.labelClone.Size = new System.Drawing.Size(37, 13);
            this.labelClone.TabIndex = 8;
            this.labelClone.Text = "Clone:";
            // 
            // comboBoxClone
            // 
            this.comboBoxClone.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.comboBoxClone.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxClone.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.comboBoxClone.Location = new System.Drawing.Point(308, 21);
            this.comboBoxClone.Margin = new System.Windows.Forms.Padding(0);
            this.comboBoxClone.Name = "comboBoxClone";
            this.comboBoxClone.Size = new System.Drawing.Size(129, 21);
            this.comboBoxClone.TabIndex = 7;
            this.comboBoxClone.TabStop = false;
            // 
            // comboBoxPaintOn
            // 
            this.comboBoxPaintOn.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.comboBoxPaintOn.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxPaintOn.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.comboBoxPaintOn.Location = new System.Drawing.Point(8, 21);
            this.comboBoxPaintOn.Margin = new System.Windows.Forms.Padding(0);
            this.comboBoxPaintOn.Name = "comboBoxPaintOn";
            this.comboBoxPaintOn.Size = new System.Drawing.Size(120, 21);
            this.comboBoxPaintOn.TabIndex = 3;
            this.comboBoxPaintOn.TabStop = false;
            // 
            // labelPlaceOn
            // 
            this.labelPlaceOn.AutoSize = true;
            this.labelPlaceOn.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.labelPlaceOn.BorderColor = System.Drawing.Color.Empty;
            this.labelPlaceOn.BorderHoverColor = System.Drawing.Color.Empty;
            this.labelPlaceOn.Location = new System.Drawing.Point(7, 4);
            this.labelPlaceOn.Name = "labelPlaceOn";
            this.labelPlaceOn.Size = new System.Drawing.Size(52, 13);
            this.labelPlaceOn.TabIndex = 4;
            this.labelPlaceOn.Text = "Place on:";
            // 
            // toolTip1
            // 
            this.toolTip1.OwnerDraw = true;
            // 
            // checkBoxDisplayAsBox
            // 
            this.checkBoxDisplayAsBox.AutoSize = true;
            this.checkBoxDisplayAsBox.Location = new System.Drawing.Point(8, 48);
            this.checkBoxDisplayAsBox.Name = "checkBoxDisplayAsBox";
            this.checkBoxDisplayAsBox.Size = new System.Drawing.Size(95, 18);
            this.checkBoxDisplayAsBox.TabIndex = 14;
            this.checkBoxDisplayAsBox.Text = "Display as Box";
            this.checkBoxDisplayAsBox.UseVisualStyleBackColor = true;
            this.checkBoxDisplayAsBox.CheckedChanged += new System.EventHandler(this.checkBoxDisplayAsBox_CheckedChanged);
            // 
            // panelPivotAlign
            // 
            this.panelPivotAlign.Controls.Add(this.ButtonPivotAlign);
            this.panelPivotAlign.Controls.Add(this.OverwritePivot);
            this.panelPivotAlign.Location = new System.Drawing.Point(440, 0);
            this.panelPivotAlign.Name = "panelPivotAlign";
            this.panelPivotAlign.Size = new System.Drawing.Size(112, 91);
            this.panelPivotAlign.TabIndex = 17;
            this.panelPivotAlign.Visible = false;
            // 
            // OverwritePivot
            // 
            this.OverwritePivot.AutoSize = true;
            this.OverwritePivot.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.OverwritePivot.Location = new System.Drawing.Point(0, 73);
            this.OverwritePivot.Name = "OverwritePivot";
            this.OverwritePivot.Padding = new System.Windows.Forms.Padding(5, 0, 0, 0);
            this.OverwritePivot.Size = new System.Drawing.Size(112, 18);
            this.OverwritePivot.TabIndex = 1;
            this.OverwritePivot.Text = "Override Pivot";
            this.OverwritePivot.UseVisualStyleBackColor = true;
            // 
            // ScrollPanel
            // 
            this.ScrollPanel.Controls.Add(this.ButtonStopPaint);
            this.ScrollPanel.Controls.Add(this.ButtonSelectNodes);
            this.ScrollPanel.Controls.Add(this.panelPivotAlign);
            this.ScrollPanel.Controls.Add(this.checkBoxDisplayAsBox);
            this.ScrollPanel.Controls.Add(this.groupBoxAlignMode);
            this.ScrollPanel.Controls.Add(this.groupBoxSpacing);
            this.ScrollPanel.Controls.Add(this.checkBoxPaintOnPainted);
            this.ScrollPanel.Controls.Add(this.ButtonSelectSurfaces);
            this.ScrollPanel.Controls.Add(this.labelPlaceMode);
            this.ScrollPanel.Controls.Add(this.comboBoxPlaceMode);
            this.ScrollPanel.Controls.Add(this.labelClone);
            this.ScrollPanel.Controls.Add(this.comboBoxClone);
            this.ScrollPanel.Controls.Add(this.comboBoxPaintOn);
            this.ScrollPanel.Controls.Add(this.labelPlaceOn);
            this.ScrollPanel.Dock = System.Windows.Forms.DockStyle.Left;
            this.ScrollPanel.Location = new System.Drawing.Point(0, 0);
            this.ScrollPanel.Name = "ScrollPanel";
            this.ScrollPanel.Size = new System.Drawing.Size(565, 110);
            this.ScrollPanel.AutoSize = true;
            // 
            // ButtonPivotAlign
            // 
            this.ButtonPivotAlign.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.ButtonPivotAlign.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ButtonPivotAlign.FlatAppearance.BorderColor = System.Drawing.Color.Gray;
            this.ButtonPivotAlign.FlatAppearance.BorderSize = 0;
            this.ButtonPivotAlign.FlatAppearance.CheckedBackColor = System.Drawing.Color.Transparent;
            this.ButtonPivotAlign.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
            this.ButtonPivotAlign.Location = new System.Drawing.Point(0, 0);
            this.ButtonPivotAlign.Name = "ButtonPivotAlign";
            this.ButtonPivotAlign.Size = new System.Drawing.Size(112, 73);
            this.ButtonPivotAlign.TabIndex = 0;
            // 
            // PlaceObjectsPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.ScrollPanel);
            this.Name = "PlaceObjectsPanel";
            this.Padding = new System.Windows.Forms.Padding(5, 3, 3, 12);
            this.Size = new System.Drawing.Size(570, 114);
            this.groupBoxAlignMode.ResumeLayout(false);
            this.groupBoxAlignMode.PerformLayout();
            this.groupBoxSpacing.ResumeLayout(false);
            this.groupBoxSpacing.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownSpacing)).EndInit();
            this.panelPivotAlign.ResumeLayout(false);
            this.panelPivotAlign.PerformLayout();
            this.ScrollPanel.ResumeLayout(false);
            this.ScrollPanel.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion
    }
}
