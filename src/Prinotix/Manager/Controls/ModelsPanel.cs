/*
 * Provides the settings panel for how models are merged into a 3ds Max scene: which material wins
 * on a name clash, whether models come in as proxies, xRefs or other reference types, and which
 * object classes are left out. The constructor builds the controls and selects the stored material
 * option. The rest of the wiring waits for the first ParentChanged event: it adds the extra merge
 * modes, reads the stored values into the controls, attaches the change handlers and subscribes to
 * scene and renderer notifications. Those subscriptions are dropped when the parent's handle is
 * destroyed or the notification source is disposed. The exclude list is a three-level checkbox
 * tree shown inside a combo box. Its checked leaf names are saved as the current exclude set and
 * matched against named presets, which are kept in a context menu.
 */
namespace Prinotix.Manager.Controls
{
    using NameForm = Prinotix.Manager.Forms.NameForm;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Configuration;
    using System.Drawing;
    using System.Linq;
    using System.IO;
    using System.Windows.Forms;
    using Prinotix.Manager.Localization.Properties;
    using Prinotix.MaxBindings;
    using Prinotix.MaxBindings.Plugin;
    using Prinotix.MaxOps;
    using Configuration = Prinotix.Manager.Configuration;
    using Form = System.Windows.Forms.Form;
    using Label = System.Windows.Forms.Label;
    using UserControl = System.Windows.Forms.UserControl;
    using CheckBox = System.Windows.Forms.CheckBox;
    using RadioButton = Prinotix.Forms.RadioButton;
    using Prinotix.Configuration;
    using Prinotix.Forms.VisualStyles;
    using Prinotix.Forms;
    using Prinotix.Forms.ShellControls;
    using Renderer = Prinotix.MaxBindings.Plugin.Renderer;

    /// <summary>
    /// User control for managing model settings.
    /// </summary>
    [Description("Панель налаштуваннь моделей")]
    public sealed class ModelsPanel : UserControl, ICategoryType
    {
        #region Private Fields

        /// <summary>
        /// Plugin whose PluginContext supplies both the Setting configuration and the settings
        /// folder path. Every read and write of options goes through it.
        /// </summary>
        private readonly Product.Plugin _plugin;
        /// <summary>
        /// Set only while ReloadModelMergeOptions pushes stored values into the controls. The
        /// checkbox and combo handlers test it, so those programmatic changes are not written back
        /// to the settings.
        /// </summary>
        private bool _reloadingMergeOptions;

        private System.ComponentModel.IContainer components;
        private Prinotix.Forms.GroupBox mergeOptionsGroupBox;
        private Prinotix.Forms.ToolTipAdvanced toolTip1;
        private Prinotix.Forms.GroupBox groupBox2;
        public Prinotix.Forms.CheckBox chkProxyPlace;
        /// <summary>
        /// Each item index is cast directly to and from ModelMerge. The designer adds the first two
        /// items (Proxy at 0, xRef at 1), and ModelsPanel_ParentChanged appends two more, so item
        /// order must follow the enum's numeric order.
        /// </summary>
        private Prinotix.Forms.ComboBoxEx mergeXrefOrProxyComboBox;
        private Prinotix.Forms.CheckBox chkProxyFileReUse;
        private Prinotix.Forms.Button XrefMergeOptions;
        private Prinotix.Forms.CheckBox chkExcludeShapes;
        private Prinotix.Forms.CheckBox chkExcludeHidden;
        /// <summary>
        /// Its Tag doubles as a marker that the saved presets have already been inserted; see
        /// contextMenuExcludePresets_Opening.
        /// </summary>
        private System.Windows.Forms.ContextMenuStrip contextMenuExcludePresets;
        private Prinotix.Forms.ToolStripButtonsMenuItem toolStripMenuItemExcludeDefault;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemSaveExcludePreset;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        private Prinotix.Forms.Button btnExcludeDefault;
        private Prinotix.Forms.CheckBox btnCustomExcludeExpression;
        /// <summary>
        /// Hosted inside excludeComboBox as its drop-down content, not placed on the panel
        /// directly. Its nodes come from MaxScript on the first drop-down.
        /// </summary>
        private Prinotix.Forms.ShellControls.ShellTreeView excludeObjectList;
        private Prinotix.Forms.ComboBoxWithControl excludeComboBox;
        private Prinotix.Forms.GroupBox materialMergeGroupBox;
        private Prinotix.Forms.RadioButton chkUseExistingMat;
        private Prinotix.Forms.RadioButton chkReplaceExistingMat;
        private Prinotix.Forms.RadioButton chkRenameNewMat;
        private Prinotix.Forms.RadioButton chkShowDialog;
        public Prinotix.Forms.TableLayoutPanelEx ScrollPanel;

        #endregion Private Fields

        #region Public Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="ModelsPanel"/> class.
        /// </summary>
        /// <param name="plugin">The product plugin used by the control.</param>
        public ModelsPanel(Product.Plugin plugin)
        {
            _plugin = plugin;
            InitializeComponent();
            // Localized texts are applied after InitializeComponent so that they replace the
            // designer's literal English strings.
            ApplyLocalization();

            if (this.DesignMode)
            {
                // Avoid performing Max-only actions while the designer loads this control.
                return;
            }

            // DesignMode is not yet set while a constructor runs, so this second check is the one
            // that actually catches the designer at this point.
            if (CustomControls.IsInDesignMode())
            {
                return;
            }

            // The tree must be attached to the combo box before any drop-down event can fill or
            // size it.
            excludeComboBox.AddControl(excludeObjectList);
            ApplySettings();
            // The remaining setup needs a Parent, because it hooks Parent.HandleDestroyed. The
            // handler detaches itself, so that setup runs only once.
            ParentChanged += ModelsPanel_ParentChanged;
            toolTip1.SetToolTip(mergeXrefOrProxyComboBox, Resources.ModelsPanel_MergeAsTooltip);
            // Until an exclude selection exists, the tooltip just repeats the combo's own caption.
            // SetExcludeComboBoxTooltip later replaces it with the checked classes.
            toolTip1.SetToolTip(excludeComboBox, excludeComboBox.Text);
            toolTip1.SetToolTip(btnCustomExcludeExpression, Resources.ModelsPanel_CustomExpressionTooltip);
        }
        #endregion Public Constructors

        #region Public Properties

        /// <summary>
        /// Gets the configuration.
        /// </summary>
        /// <value>
        /// The configuration.
        /// </value>
        public Configuration Setting => PluginContext.Get(_plugin).Config;

        /// <summary>
        /// Gets the <see cref="AssetCategory"/> type of the panel.
        /// </summary>
        public AssetCategory Type => AssetCategory.Models;

        /// <summary>
        /// Fixed pairing of each MaterialMerge value with its radio button. MergeOptionButton
        /// searches it to map a stored value to a control, and MergeOptions_CheckedChanged uses it
        /// to map a control back to a value.
        /// </summary>
        private IEnumerable<KeyValuePair<MaterialMerge, RadioButton>> MergeOptionButtons
        {
            get
            {
                yield return new KeyValuePair<MaterialMerge, RadioButton>(MaterialMerge.UseSceneMaterial, chkUseExistingMat);
                yield return new KeyValuePair<MaterialMerge, RadioButton>(MaterialMerge.UseMergedMaterial, chkReplaceExistingMat);
                yield return new KeyValuePair<MaterialMerge, RadioButton>(MaterialMerge.AutoRename, chkRenameNewMat);
                yield return new KeyValuePair<MaterialMerge, RadioButton>(MaterialMerge.AskUser, chkShowDialog);
            }
        }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Replaces the designer's texts and sets tooltips from the localized resources. It touches
        /// only text, so it is safe to run before any settings are read.
        /// </summary>
        private void ApplyLocalization()
        {
            toolStripMenuItemExcludeDefault.Text = Resources.ModelsPanel_DefaultPreset;
            toolStripMenuItemSaveExcludePreset.Text = Resources.ModelsPanel_SaveAsPreset;
            materialMergeGroupBox.Text = Resources.ModelsPanel_MaterialMergeOptionsColon;
            chkUseExistingMat.Text = Resources.ModelsPanel_UseSceneMaterial;
            chkReplaceExistingMat.Text = Resources.ModelsPanel_UseMergedMaterial;
            chkRenameNewMat.Text = Resources.ModelsPanel_AutoRenameMergedMaterial;
            chkShowDialog.Text = Resources.MergeOptions_DisplayDialog;
            toolTip1.SetToolTip(chkUseExistingMat, Resources.ModelsPanel_UseSceneMaterialTooltip);
            toolTip1.SetToolTip(chkReplaceExistingMat, Resources.ModelsPanel_UseMergedMaterialTooltip);
            toolTip1.SetToolTip(chkRenameNewMat, Resources.ModelsPanel_AutoRenameTooltip);
            toolTip1.SetToolTip(chkShowDialog, Resources.MergeOptions_ShowDialogTooltip);
            groupBox2.Text = Resources.AssignPreviews_Exclude;
            btnCustomExcludeExpression.Text = Resources.Enum_SmartComparsion_Custom;
            chkExcludeShapes.Text = Resources.ModelsPanel_ShapesNotRenderable;
            chkExcludeHidden.Text = Resources.ModelsPanel_HiddenFrozenNotRenderable;
            excludeComboBox.Text = Resources.ModelsPanel_ExcludeObjectsByClass;
            mergeOptionsGroupBox.Text = Resources.ModelsPanel_ModelMergeOptionsColon;
            XrefMergeOptions.Text = Resources.ModelsPanel_XrefOptions;
            chkProxyFileReUse.Text = Resources.ModelsPanel_UseExistingProxyFile;
        }

        /// <summary>
        /// Checks the radio button for the stored material option. A stored value with no matching
        /// button is replaced by AskUser in the settings as well as in the UI.
        /// </summary>
        private void ApplySettings()
        {
            if (CustomControls.IsInDesignMode())
            {
                return;
            }

            var merge = MergeOptionButton(Setting.Properties.MergeOptions.SceneMaterialMerge);
            if (merge == null)
            {
                Setting.Properties.MergeOptions.SceneMaterialMerge = MaterialMerge.AskUser;
                merge = MergeOptionButton(MaterialMerge.AskUser);
            }

            // This runs before the handlers are attached, so it does not write the value back
            // through MergeOptions_CheckedChanged.
            merge.Checked = true;
            foreach (var optionButton in MergeOptionButtons)
            {
                // Removing before adding keeps exactly one subscription per button, even if this
                // method runs more than once.
                optionButton.Value.CheckedChanged -= MergeOptions_CheckedChanged;
                optionButton.Value.CheckedChanged += MergeOptions_CheckedChanged;
            }
        }

        /// <summary>
        /// Linear lookup over the four pairs. It returns null when the value has no button, for
        /// example an out-of-range enum stored in the settings.
        /// </summary>
        private RadioButton MergeOptionButton(MaterialMerge option)
        {
            foreach (var optionButton in MergeOptionButtons)
            {
                if (optionButton.Key == option)
                {
                    return optionButton.Value;
                }
            }

            return null;
        }

        /// <summary>
        /// Reloads the model merge/exclude options from the saved settings.
        /// </summary>
        public void ReloadOptions()
        {
            // Refreshes the checkboxes and the merge-mode combo first, then the material radio
            // group below.
            ReloadModelMergeOptions();

            var merge = MergeOptionButton(Setting.Properties.MergeOptions.SceneMaterialMerge);
            if (merge == null)
            {
                Setting.Properties.MergeOptions.SceneMaterialMerge = MaterialMerge.AskUser;
                merge = MergeOptionButton(MaterialMerge.AskUser);
            }

            // Nothing to do if the right button is already checked. This also keeps a redundant
            // write out of the settings.
            if (merge == null || merge.Checked)
            {
                return;
            }

            // The handlers are detached while the button is switched. This keeps the programmatic
            // change from running MergeOptions_CheckedChanged for the button being cleared and for
            // the one being checked; they are reattached right after.
            foreach (var optionButton in MergeOptionButtons)
            {
                optionButton.Value.CheckedChanged -= MergeOptions_CheckedChanged;
            }

            merge.Checked = true;

            foreach (var optionButton in MergeOptionButtons)
            {
                optionButton.Value.CheckedChanged += MergeOptions_CheckedChanged;
            }
        }

        /// <summary>
        /// Pushes stored exclude and proxy values into the controls under the
        /// _reloadingMergeOptions guard. The finally block clears the guard even if a settings read
        /// throws. It returns early if the control is disposed or the combo has no items.
        /// </summary>
        private void ReloadModelMergeOptions()
        {
            if (IsDisposed || mergeXrefOrProxyComboBox.Items.Count == 0)
            {
                return;
            }

            _reloadingMergeOptions = true;
            try
            {
                chkExcludeShapes.Checked = Setting.Properties.MergeOptions.ExcludeShapes;
                chkExcludeHidden.Checked = Setting.Properties.MergeOptions.ExcludeHidden;
                btnCustomExcludeExpression.Checked = Setting.Properties.MergeOptions.EnableExcludeExpression;
                chkProxyFileReUse.Checked = Setting.MergeOptions.ProxyFileUse;
                chkProxyPlace.Checked = Setting.MergeOptions.ProxyPlace;
                // The merge-mode combo is usable only while the proxy/xRef placement box is
                // ticked.
                mergeXrefOrProxyComboBox.Enabled = chkProxyPlace.Checked;

                var mergeOption = Setting.Properties.MergeOptions.ModelMerge;
                // A stored mode whose index is beyond the current items leaves the selection as it
                // was. For example, mode 3 with only the two designer items present is skipped.
                if ((int)mergeOption < mergeXrefOrProxyComboBox.Items.Count)
                {
                    mergeXrefOrProxyComboBox.SelectedIndex = (int)mergeOption;
                }
                // Called whether or not the index was applied, so the dependent buttons follow the
                // stored mode.
                SetProxyFileUseEnabled(mergeOption);
            }
            finally
            {
                _reloadingMergeOptions = false;
            }
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Radio buttons raise CheckedChanged both for the one being cleared and for the one being
        /// set. Only the newly checked button's value is stored.
        /// </summary>
        private void MergeOptions_CheckedChanged(object sender, EventArgs e)
        {
            var radio = (RadioButton)sender;
            if (!radio.Checked)
            {
                return;
            }

            foreach (var optionButton in MergeOptionButtons)
            {
                if (ReferenceEquals(optionButton.Value, radio))
                {
                    Setting.Properties.MergeOptions.SceneMaterialMerge = optionButton.Key;
                    break;
                }
            }
        }

        /// <summary>
        /// One-time setup that runs once the panel has a parent. Initial values are written to the
        /// controls before most handlers are attached, so loading them does not save them again.
        /// </summary>
        private void ModelsPanel_ParentChanged(object sender, EventArgs e)
        {
            if (CustomControls.IsInDesignMode())
            {
                return;
            }

            ParentChanged -= ModelsPanel_ParentChanged;
            // The parent's handle being destroyed is the signal to drop the Max notification
            // subscriptions, which could otherwise outlive this panel.
            Parent.HandleDestroyed += Parent_HandleDestroyed;

            Setting.Properties.MergeOptions.UpdateDefaultPreset();

            chkExcludeShapes.Checked = Setting.Properties.MergeOptions.ExcludeShapes;
            chkExcludeHidden.Checked = Setting.Properties.MergeOptions.ExcludeHidden;
            btnCustomExcludeExpression.Checked = Setting.Properties.MergeOptions.EnableExcludeExpression;
            chkProxyFileReUse.Checked = Setting.MergeOptions.ProxyFileUse;

            var mergeOption = Setting.Properties.MergeOptions.ModelMerge;

            // Appends the third merge mode. If it is unavailable, the item stays listed but is
            // disabled, and a stored choice of it is shown as Proxy instead. That substitution
            // changes only the selection, not the stored value.
            var item = mergeXrefOrProxyComboBox.Items.Add(Resources.ModelsPanel_MergeAsSiniProxSi);
            if (!Setting.Properties.MergeOptions.IsSiniProxSiAvailable)
            {
                mergeXrefOrProxyComboBox.DisableItem(item);
                if (mergeOption == ModelMerge.AsSiniProxSi)
                {
                    mergeOption = ModelMerge.AsProxy;
                }
            }

            var smartRefs = Setting.Properties.MergeOptions.IsSmartRefsAvailable;

            // Same pattern for the fourth mode: when it is unavailable, a stored SmartRefs choice
            // is shown as xRef.
            item = mergeXrefOrProxyComboBox.Items.Add(Resources.ModelsPanel_MergeAsSmartRefs);
            if (!smartRefs)
            {
                mergeXrefOrProxyComboBox.DisableItem(item);
                if (mergeOption == ModelMerge.AsSmartRefs)
                {
                    mergeOption = ModelMerge.AsXref;
                }
            }

            // MergeXrefOrProxy_IndexChanged is attached only further down, so this selection does
            // not write the (possibly substituted) mode back to the settings.
            mergeXrefOrProxyComboBox.SelectedIndex = (int)mergeOption;
            SetProxyFileUseEnabled(mergeOption);

            chkExcludeShapes.CheckedChanged += Exclude_CheckedChanged;
            chkExcludeHidden.CheckedChanged += Exclude_CheckedChanged;
            btnCustomExcludeExpression.Click += BtnCustomExcludeExpression_Click;

            chkProxyPlace.CheckedChanged += MergeXrefOrProxy_CheckedChanged;
            chkProxyFileReUse.CheckedChanged += MergeXrefOrProxy_CheckedChanged;
            XrefMergeOptions.Click += XrefMergeOptions_Click;
            // The CheckedChanged handler is already attached here. If this changes the box's
            // state, MergeXrefOrProxy_CheckedChanged runs and may switch an unsupported Proxy
            // selection to xRef.
            chkProxyPlace.Checked = Setting.MergeOptions.ProxyPlace;
            mergeXrefOrProxyComboBox.Enabled = chkProxyPlace.Checked;

            mergeXrefOrProxyComboBox.SelectedIndexChanged += MergeXrefOrProxy_IndexChanged;
            excludeObjectList.BeforeSelect += excludeObjectList_BeforeSelect;
            excludeObjectList.NodeMouseClick += excludeObjectList_NodeMouseClick;
            excludeObjectList.AfterExpand += SetDropDownHeight;
            excludeObjectList.AfterCollapse += SetDropDownHeight;

            excludeComboBox.DropDown += DropDown_DropDown;
            excludeComboBox.DropDownClosed += DropDown_DropDownClosed;

            btnExcludeDefault.Click += ExcludeDefault_Click;

            // Opening a file or switching the renderer can change proxy support.
            // UpdateMergeProxyOption then re-checks the current selection.
            MaxOps.Scene.FilePostOpen += UpdateMergeProxyOption;
            MaxNotifications.Instance.RendererChanged += UpdateMergeProxyOption;
            MaxNotifications.Instance.Disposing += Instance_Disposing;

            contextMenuExcludePresets.ItemClicked += ContextMenuExcludePresets_ItemClicked;

            // With no preset file on disk, the default preset's menu text is recorded as the
            // current preset.
            if (!File.Exists(Setting.Properties.MergeOptions.ExcludePresetIni))
            {
                Setting.Properties.MergeOptions.CurrentExcludePreset = toolStripMenuItemExcludeDefault.Text;
            }

            // The custom exclude expression is stored as a text file in the plugin's settings
            // folder.
            Setting.MergeOptions.Exclude.PathToExcludeExpression = Path.Combine(PluginContext.Get(_plugin).Paths.Settings, "ExcludeExpression.txt");

            UpdatePresetButtonToolTip();
        }

        private void Parent_HandleDestroyed(object sender, EventArgs e)
        {
            UnSubscribeMaxNotificationListener();
        }

        /// <summary>
        /// The handler detaches itself from the disposing source before removing the other
        /// subscriptions.
        /// </summary>
        private void Instance_Disposing(object sender, EventArgs e)
        {
            MaxNotifications.Instance.Disposing -= Instance_Disposing;
            UnSubscribeMaxNotificationListener();
        }

        private void UnSubscribeMaxNotificationListener()
        {
            // Once MaxNotifications is disposed, Instance must not be touched, so unsubscribing is
            // skipped.
            if (!MaxNotifications.IsDisposed)
            {
                MaxOps.Scene.FilePostOpen -= UpdateMergeProxyOption;
                MaxNotifications.Instance.RendererChanged -= UpdateMergeProxyOption;
            }
        }

        /// <summary>
        /// Moves the selection from Proxy (index 0) to xRef (index 1) when proxy reuse is enabled
        /// but the renderer cannot use proxies. The new index fires MergeXrefOrProxy_IndexChanged,
        /// which stores the xRef mode.
        /// </summary>
        private void UpdateMergeProxyOption(object sender, EventArgs e)
        {
            if (IsDisposed)
            {
                return;
            }

            // chkProxyFileReUse is enabled only when placement is on and the mode is Proxy, so
            // this test limits the switch to that state.
            if (chkProxyFileReUse.Enabled && mergeXrefOrProxyComboBox.SelectedIndex == 0)
            {
                if (!Setting.Properties.MergeOptions.RendererSupportProxy)
                {
                    mergeXrefOrProxyComboBox.SelectedIndex = 1;
                }
            }
        }

        /// <summary>
        /// Enables proxy reuse only for Proxy mode and the xRef options button only for xRef mode,
        /// both only while placement is ticked. The reuse state is set first because
        /// UpdateMergeProxyOption reads chkProxyFileReUse.Enabled.
        /// </summary>
        private void SetProxyFileUseEnabled(ModelMerge mergeOption)
        {
            if (IsDisposed)
            {
                return;
            }

            chkProxyFileReUse.Enabled = chkProxyPlace.Checked && mergeOption == ModelMerge.AsProxy;
            UpdateMergeProxyOption(null, EventArgs.Empty);
            XrefMergeOptions.Enabled = chkProxyPlace.Checked && mergeOption == ModelMerge.AsXref;
        }

        /// <summary>
        /// Stores the chosen mode at once. For Proxy with a renderer that cannot generate proxies,
        /// it lists the renderers that can and falls back to xRef.
        /// </summary>
        private void MergeXrefOrProxy_IndexChanged(object sender, EventArgs e)
        {
            if (_reloadingMergeOptions)
            {
                return;
            }

            var mergeOption = (ModelMerge)mergeXrefOrProxyComboBox.SelectedIndex;
            Setting.Properties.MergeOptions.ModelMerge = mergeOption;

            var renderer = PluginManager.Renderer.CurrentRenderer;
            if (mergeOption == ModelMerge.AsProxy && (renderer.Proxy == null || !renderer.Proxy.CanGenerate))
            {
                String message = "The current renderer not supported for Proxy\n";
                message += "Please use one from the next renderers:\n";
                // Only top-level renderers (no parent) that have a proxy generator able to
                // generate are offered in the message.
                foreach (Renderer sup in PluginManager.Instance.Renderers)
                {
                    if (!PluginManager.Renderer.HasParent(sup) && sup.Proxy != null && sup.Proxy.CanGenerate)
                    {
                        message += "\t" + sup.DisplayName + "\n";
                    }
                }
                MessageBox.Show(this, message, Resources.ModelsPanel_MergeAsProxyCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
                // Switching to index 1 re-enters this handler. The second pass stores xRef and
                // updates the dependent buttons through the else branch.
                mergeXrefOrProxyComboBox.SelectedIndex = 1;
            }
            else
            {
                SetProxyFileUseEnabled(mergeOption);
            }
        }

        /// <summary>
        /// Writes the exclude checkbox that raised the event to the matching setting. The sender is
        /// matched by reference, and other senders are ignored.
        /// </summary>
        private void Exclude_CheckedChanged(object sender, EventArgs e)
        {
            if (_reloadingMergeOptions)
            {
                return;
            }

            var box = (CheckBox)sender;
            if (box == chkExcludeShapes)
            {
                Setting.Properties.MergeOptions.ExcludeShapes = box.Checked;
            }
            else if (box == chkExcludeHidden)
            {
                Setting.Properties.MergeOptions.ExcludeHidden = box.Checked;
            }
        }

        /// <summary>
        /// The custom button has AutoCheck off, so clicking it does not toggle it. After the modal
        /// editor closes, its pressed state is reread from the setting.
        /// </summary>
        private void BtnCustomExcludeExpression_Click(object sender, EventArgs e)
        {
            var customExcludeExpression = new OptionsPanels.CustomExcludeExpression(Setting.MergeOptions.Exclude);
            customExcludeExpression.ShowDialog(this);
            btnCustomExcludeExpression.Checked = Setting.Properties.MergeOptions.EnableExcludeExpression;
        }

        /// <summary>
        /// Handles the placement checkbox and the proxy reuse checkbox. Turning placement on with
        /// Proxy selected re-checks renderer support and drops to xRef if it is missing.
        /// </summary>
        private void MergeXrefOrProxy_CheckedChanged(object sender, EventArgs e)
        {
            if (_reloadingMergeOptions)
            {
                return;
            }

            var box = (CheckBox)sender;
            if (box == chkProxyPlace)
            {
                Setting.MergeOptions.ProxyPlace = box.Checked;
                mergeXrefOrProxyComboBox.Enabled = box.Checked;

                var mergeOption = (ModelMerge)mergeXrefOrProxyComboBox.SelectedIndex;
                if (box.Checked && mergeOption == ModelMerge.AsProxy)
                {
                    var renderer = PluginManager.Renderer.CurrentRenderer;
                    if (renderer.Proxy == null || !renderer.Proxy.CanGenerate)
                    {
                        // This selection change also runs MergeXrefOrProxy_IndexChanged, which
                        // stores xRef too and updates the dependent buttons.
                        mergeXrefOrProxyComboBox.SelectedIndex = 1;
                        Setting.Properties.MergeOptions.ModelMerge = ModelMerge.AsXref;
                    }
                    else
                    {
                        SetProxyFileUseEnabled(mergeOption);
                    }
                }
                else
                {
                    SetProxyFileUseEnabled(mergeOption);
                }
            }
            else if (box == chkProxyFileReUse)
            {
                Setting.MergeOptions.ProxyFileUse = box.Checked;
            }
        }

        /// <summary>
        /// Opens the MaxScript xRef merge options dialog, passing the host form's handle. Nothing
        /// happens while the panel is not on a form.
        /// </summary>
        private void XrefMergeOptions_Click(object sender, EventArgs e)
        {
            var form = FindForm();
            if (form != null)
            {
                MaxScript.OnCreateDialog("MergeXRefOptionsRollout", "", -1, -1, (int)form.Handle);
            }
        }

        /// <summary>
        /// Fills the tree from MaxScript only while it is empty, then applies the stored exclude
        /// names. A failed or null fetch leaves the tree empty, so the next drop-down tries again.
        /// </summary>
        private void FillObjectsList()
        {
            string[] excludObjects = Setting.Properties.MergeOptions.ExcludeObjects;

            if (excludeObjectList.Nodes.Count == 0)
            {
                try
                {
                    var nodes = MaxScript.OnExecuteMaxScript<TreeNode[]>("PrinotixExcludeList.FillObjectsList()", Product.Plugin.Manager);
                    if (nodes != null)
                    {
                        excludeObjectList.Nodes.AddRange(nodes);
                    }
                }
                catch (Exception exception)
                {
                    // Errors are only written to the console; the panel keeps working without the
                    // class list.
                    Console.WriteLine("{0}\n", exception.Message);
                }
            }

            UpdateExcludeNodesStates(excludObjects);
        }

        /// <summary>
        /// Walks the category, class and subclass levels. Leaves are checked when their Name is in
        /// excludObjects, matched case-insensitively, and parents become checked, indeterminate or
        /// unchecked from their children. Passing null keeps the current leaf checks and only
        /// recomputes the parent states.
        /// </summary>
        private void UpdateExcludeNodesStates(string[] excludObjects)
        {
            foreach (TreeNodeEx categoryNode in excludeObjectList.Nodes)
            {
                try
                {
                    var checkedCategoryNodesCount = 0;
                    // The category starts unchecked each pass, so an earlier indeterminate state
                    // does not carry over.
                    categoryNode.Checked = false;
                    foreach (TreeNodeEx classNode in categoryNode.Nodes)
                    {
                        if (classNode.Nodes.Count > 0)
                        {
                            var checkedClassNodesCount = 0;
                            foreach (TreeNodeEx subClassNode in classNode.Nodes)
                            {
                                if (excludObjects != null)
                                {
                                    subClassNode.Checked = excludObjects.Contains(subClassNode.Name, StringComparer.OrdinalIgnoreCase);
                                }
                                if (subClassNode.Checked)
                                {
                                    checkedClassNodesCount++;
                                }
                            }

                            // For example, 3 subclasses with 2 checked make the class
                            // indeterminate and also mark its category indeterminate. With 3 of 3
                            // checked the class is checked, and with 0 it is cleared.
                            if (checkedClassNodesCount == classNode.Nodes.Count)
                            {
                                classNode.Checked = true;
                            }
                            else if (checkedClassNodesCount > 0)
                            {
                                classNode.CheckState = CheckState.Indeterminate;
                                categoryNode.CheckState = CheckState.Indeterminate;
                            }
                            else
                            {
                                classNode.Checked = false;
                            }
                        }
                        else if (excludObjects != null)
                        {
                            classNode.Checked = excludObjects.Contains(classNode.Name, StringComparer.OrdinalIgnoreCase);
                        }

                        if (classNode.Checked)
                        {
                            checkedCategoryNodesCount++;
                        }
                    }

                    // A category with no class nodes also gets here with 0 == 0 and ends up
                    // checked.
                    if (checkedCategoryNodesCount == categoryNode.Nodes.Count)
                    {
                        categoryNode.Checked = true;
                    }
                    else if (checkedCategoryNodesCount > 0)
                    {
                        categoryNode.CheckState = CheckState.Indeterminate;
                    }
                }
                catch
                {

                }
            }

            // Counts in the node labels and the combo tooltip are refreshed after every state
            // change.
            UpdateParentNodeText();
            SetExcludeComboBoxTooltip();
        }


        /// <summary>
        /// Applies the theme on every opening. The first time, it also inserts the saved presets
        /// after the default item, skipping any preset named like the default. On each opening, it
        /// checks the item whose text equals the current preset.
        /// </summary>
        private void contextMenuExcludePresets_Opening(object sender, EventArgs e)
        {
            contextMenuExcludePresets.Renderer = ColorTheme.GetToolStripRenderer();
            ColorTheme.UpdateContextMenuColor(contextMenuExcludePresets);

            if (contextMenuExcludePresets.Tag == null)
            {
                // Any non-null Tag marks the saved presets as inserted, so later openings do not
                // add them again.
                contextMenuExcludePresets.Tag = 1;
                string[] presetNames = Setting.Properties.MergeOptions.ExcludePresets;
                int index = 1;
                foreach (var name in presetNames)
                {
                    if (name != toolStripMenuItemExcludeDefault.Text)
                    {
                        var itemButton = new ToolStripButtonsMenuItem(name, true, true)
                        {
                            UseRemoveButton = true,
                            UseEditButton = false
                        };
                        itemButton.RemoveClick += item_RemoveClick;
                        contextMenuExcludePresets.Items.Insert(index, itemButton);
                        index++;
                    }
                }
            }

            foreach (var item in contextMenuExcludePresets.Items)
            {
                var menuItem = item as ToolStripButtonsMenuItem;
                if (menuItem != null)
                {
                    menuItem.Checked = menuItem.Text == Setting.Properties.MergeOptions.CurrentExcludePreset;
                }
            }
        }

        /// <summary>
        /// After confirmation, deletes the preset from the settings and the menu and makes the
        /// default preset current. The tree is then refilled from the default's exclude list. The
        /// default item itself cannot be removed.
        /// </summary>
        private void item_RemoveClick(object sender, EventArgs e)
        {
            var menuItem = sender as ToolStripButtonsMenuItem;
            if (menuItem != null && menuItem != toolStripMenuItemExcludeDefault)
            {
                var result = MessageBox.Show(this, String.Format(Resources.ModelsPanel_RemovePresetQuestionFormat, menuItem.Text), Resources.ModelsPanel_RemovePresetCaption, MessageBoxButtons.YesNo);
                if (result == DialogResult.Yes)
                {
                    Setting.Properties.MergeOptions.RemovePreset(menuItem.Text);
                    contextMenuExcludePresets.Items.Remove(menuItem);
                    Setting.Properties.MergeOptions.CurrentExcludePreset = toolStripMenuItemExcludeDefault.Text;
                    UpdatePresetButtonToolTip();
                    toolStripMenuItemExcludeDefault.Checked = true;
                    FillObjectsList();
                }
            }
        }

        /// <summary>
        /// Selecting a different preset unchecks all other preset items. Before switching, it
        /// offers to save the current excludes if they are non-empty and match no saved preset,
        /// since switching would replace them. The Save as Preset item is a plain menu item, so it
        /// reaches the else branch.
        /// </summary>
        private void ContextMenuExcludePresets_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            var menuItem = e.ClickedItem as ToolStripButtonsMenuItem;
            if (menuItem != null)
            {
                // Clicking the preset that is already checked does nothing.
                if (menuItem.Checked)
                {
                    return;
                }

                foreach (var item in contextMenuExcludePresets.Items)
                {
                    var currentMenuItem = item as ToolStripButtonsMenuItem;
                    if (currentMenuItem != null && currentMenuItem != e.ClickedItem)
                    {
                        currentMenuItem.Checked = false;
                    }
                }

                if (Setting.Properties.MergeOptions.ExcludeObjects.Length != 0 &&
                    FindPresetByExcludes(Setting.Properties.MergeOptions.ExcludeObjects.ToList()) == null)
                {
                    var result = MessageBox.Show(this, Resources.ModelsPanel_SaveExcludedAsPresetQuestion, Resources.ModelsPanel_ExcludePresetCaption, MessageBoxButtons.YesNo);
                    if (result == DialogResult.Yes)
                    {
                        SavePresetName();
                    }
                }

                Setting.Properties.MergeOptions.CurrentExcludePreset = menuItem.Text;
                UpdatePresetButtonToolTip();
                // Refilling the tree reloads the leaf checks from the newly selected preset.
                FillObjectsList();
            }
            else if (e.ClickedItem == toolStripMenuItemSaveExcludePreset)
            {
                SavePresetName();
            }
        }

        private void UpdatePresetButtonToolTip()
        {
            string tooltip = string.Format(Resources.ModelsPanel_ExcludePresetsFormat, Setting.Properties.MergeOptions.CurrentExcludePreset);
            // "NotSavePreset" is treated as a special name that gets the generic presets tooltip
            // instead of the name format.
            if (Setting.Properties.MergeOptions.CurrentExcludePreset == "NotSavePreset")
            {
                tooltip = Resources.ModelsPanel_ExcludePresetsTooltip;
            }
            toolTip1.SetToolTip(btnExcludeDefault, tooltip);
        }

        /// <summary>
        /// Asks for a name and saves the current excludes under it, making it the current preset.
        /// An existing name (compared case-insensitively) is overwritten, and its menu item takes
        /// the new casing; a new name gets a removable menu item.
        /// </summary>
        private void SavePresetName()
        {
            // NameForm_FormClosing runs before the dialog closes, so the user can refuse to
            // overwrite and stay in the dialog.
            var nameForm = new NameForm("");
            nameForm.FormClosing += NameForm_FormClosing;
            if (nameForm.ShowDialog(this) == DialogResult.OK)
            {
                // Captured before AddPreset, which may add the name and would make this test
                // always true.
                bool presetNameExists = Setting.Properties.MergeOptions.ExcludePresets.Contains(nameForm.ReturnName, StringComparer.OrdinalIgnoreCase);

                var excludes = Setting.Properties.MergeOptions.ExcludeObjects;
                Setting.Properties.MergeOptions.CurrentExcludePreset = nameForm.ReturnName;
                UpdatePresetButtonToolTip();
                Setting.Properties.MergeOptions.AddPreset(Setting.Properties.MergeOptions.CurrentExcludePreset, excludes);

                if (presetNameExists)
                {
                    foreach (ToolStripItem item in contextMenuExcludePresets.Items)
                    {
                        if (item is ToolStripButtonsMenuItem &&
                            item.Text.Equals(nameForm.ReturnName, StringComparison.OrdinalIgnoreCase))
                        {
                            item.Text = nameForm.ReturnName;
                            break;
                        }
                    }

                }
                else
                {
                    var itemButton = new ToolStripButtonsMenuItem(nameForm.ReturnName, true, true)
                    {
                        UseRemoveButton = true,
                        UseEditButton = false
                    };
                    itemButton.RemoveClick += item_RemoveClick;

                    // New presets go just before the first separator, so they stay above the Save
                    // as Preset item.
                    int index = 0;
                    foreach (var item in contextMenuExcludePresets.Items)
                    {
                        if (item is ToolStripSeparator)
                        {
                            break;
                        }

                        index++;
                    }
                    contextMenuExcludePresets.Items.Insert(index, itemButton);
                }
            }
        }

        /// <summary>
        /// When the typed name already exists (ignoring case), it asks whether to overwrite.
        /// Answering No cancels the close and keeps the name dialog open.
        /// </summary>
        private void NameForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            var nameForm = sender as NameForm;
            if (nameForm != null)
            {
                if (Setting.Properties.MergeOptions.ExcludePresets.Contains(nameForm.ReturnName, StringComparer.OrdinalIgnoreCase))
                {
                    var result = MessageBox.Show(this, String.Format(Resources.ModelsPanel_PresetAlreadyExistsFormat, nameForm.ReturnName), Resources.ModelsPanel_ExcludePresetCaption, MessageBoxButtons.YesNo);
                    if (result == DialogResult.No)
                    {
                        e.Cancel = true;
                    }
                }
            }
        }

        /// <summary>
        /// Shows the presets menu directly below the button.
        /// </summary>
        private void ExcludeDefault_Click(object sender, EventArgs e)
        {
            contextMenuExcludePresets.Show(btnExcludeDefault, 0, btnExcludeDefault.Height);
        }

        /// <summary>
        /// Sizes the open drop-down. With everything collapsed it is four rows high (18 × 4 = 72
        /// pixels at the designer's item height). Once any category is expanded it is a fixed 340
        /// pixels, and the width grows to fit the rightmost category or class label.
        /// </summary>
        private void SetDropDownHeight(object sender, EventArgs e)
        {
            if (!excludeComboBox.DroppedDown)
            {
                return;
            }

            int height = excludeObjectList.ItemHeight * 4;
            int width = excludeComboBox.Width;
            foreach (TreeNode node1 in excludeObjectList.Nodes)
            {
                if (node1.IsExpanded)
                {
                    height = 340;
                    width = Math.Max(width, node1.Bounds.Right);
                    foreach (TreeNode node2 in node1.Nodes)
                    {
                        width = Math.Max(width, node2.Bounds.Right);
                    }
                }
            }
            // The scroll bar width plus 5 is added. For example, a rightmost label edge at 250
            // with a 17-pixel scroll bar gives a drop-down width of 272.
            int vertScrollWidth = SystemInformation.VerticalScrollBarWidth + 5;
            excludeComboBox.DropDownWidth = width + vertScrollWidth;
            excludeComboBox.DropDownHeight = height;
        }

        /// <summary>
        /// Selection is always cancelled; only the checkboxes carry meaning in this tree.
        /// </summary>
        private void excludeObjectList_BeforeSelect(object sender, TreeViewCancelEventArgs e)
        {
            e.Cancel = true;
        }

        /// <summary>
        /// Reacts only to clicks on a node's checkbox image. It copies the node's Checked state to
        /// its children and grandchildren, then recomputes the parent states.
        /// </summary>
        private void excludeObjectList_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            if (excludeObjectList.HitTest(e.X, e.Y).Location != TreeViewHitTestLocations.StateImage)
            {
                return;
            }

            var mainNode = e.Node;
            if (mainNode == null)
            {
                return;
            }

            foreach (TreeNodeEx node in mainNode.Nodes)
            {
                node.Checked = mainNode.Checked;
                foreach (TreeNodeEx subNode in node.Nodes)
                {
                    subNode.Checked = node.Checked;
                }
            }

            // null keeps the leaf checks just set here instead of reloading them from the
            // settings.
            UpdateExcludeNodesStates(null);
        }

        /// <summary>
        /// Lists the checked classes in the tooltip: a fully checked category by its own label,
        /// otherwise its checked class nodes; subclass nodes are not listed. Labels come from Tag,
        /// because Text carries the count suffix.
        /// </summary>
        private void SetExcludeComboBoxTooltip()
        {
            var checkedList = new List<TreeNode>();

            foreach (TreeNode node in excludeObjectList.Nodes)
            {
                if (node.Checked)
                {
                    checkedList.Add(node);
                }
                else
                {
                    foreach (TreeNode subNode in node.Nodes)
                    {
                        if (subNode.Checked)
                        {
                            checkedList.Add(subNode);
                        }
                    }
                }
            }

            if (checkedList.Count == 0)
            {
                toolTip1.SetToolTip(excludeComboBox, string.Empty);
                return;
            }

            // Labels are joined with ", ", and a new line starts once the current line measures
            // 300 pixels or more. For example, checked A, B and C that fit on one line give "A, B,
            // C".
            string currentLineString = checkedList[0].Tag + ", ";
            string toolTipText = string.Empty;
            for (int i = 1; i < checkedList.Count; i++)
            {
                if (TextRenderer.MeasureText(currentLineString, this.Font).Width < 300)
                {
                    currentLineString += checkedList[i].Tag + ", ";
                }
                else
                {
                    toolTipText += currentLineString + "\n";
                    currentLineString = checkedList[i].Tag + ", ";
                }

                if (i == checkedList.Count - 1)
                {
                    toolTipText += currentLineString;
                }
            }

            // With a single entry the loop never runs, so the lone "A, " is used as is.
            if (toolTipText == string.Empty)
            {
                toolTipText += currentLineString;
            }
            // Trimming removes the trailing space and then the trailing comma left by the last
            // entry.
            toolTipText = toolTipText.Trim().TrimEnd(',');

            toolTip1.InitialDelay = 1500;
            toolTip1.ReshowDelay = 2000;
            toolTip1.SetToolTip(excludeComboBox, toolTipText);
            // Hiding right after the update keeps an already visible tooltip from showing stale
            // text.
            toolTip1.Hide();
        }

        /// <summary>
        /// On the first opening the empty tree's images are cleared and the tree is filled. On
        /// every opening the count labels and the drop-down size are refreshed.
        /// </summary>
        private void DropDown_DropDown(object sender, EventArgs e)
        {
            if (excludeObjectList.Nodes.Count == 0)
            {
                excludeObjectList.ImageList.Images.Clear();
                FillObjectsList();
            }

            UpdateParentNodeText();
            SetDropDownHeight(sender, e);
        }

        /// <summary>
        /// Collects the names of checked leaves, whether subclass nodes or childless class nodes,
        /// and sorts them. The current preset name is kept if its list matches, case-insensitively.
        /// Otherwise the first matching preset becomes current, or the current name becomes null.
        /// The list is then stored under that name.
        /// </summary>
        private void DropDown_DropDownClosed(object sender, EventArgs e)
        {
            var excludeObjects = new List<string>();
            foreach (TreeNode node1 in excludeObjectList.Nodes)
            {
                try
                {
                    foreach (TreeNode node2 in node1.Nodes)
                    {
                        if (node2.Nodes.Count > 0)
                        {
                            foreach (TreeNode node3 in node2.Nodes)
                            {
                                if (node3.Checked)
                                {
                                    excludeObjects.Add(node3.Name);
                                }
                            }
                        }
                        else
                        {
                            if (node2.Checked)
                            {
                                excludeObjects.Add(node2.Name);
                            }
                        }
                    }
                }
                catch
                {
                }
            }

            excludeObjects.Sort();
            bool presetNameExists = false;
            if (!string.IsNullOrWhiteSpace(Setting.Properties.MergeOptions.CurrentExcludePreset))
            {
                var currentPreset = Setting.Properties.MergeOptions.GetExcludeObjects(Setting.Properties.MergeOptions.CurrentExcludePreset)
                    .ToList();
                currentPreset.Sort();

                // Both lists are sorted first, so the comparison ignores order: {"Box","sphere"}
                // matches a preset holding {"Sphere","box"}.
                if (currentPreset.SequenceEqual(excludeObjects, StringComparer.OrdinalIgnoreCase))
                {
                    presetNameExists = true;
                }
            }

            if (!presetNameExists)
            {
                string presetName = FindPresetByExcludes(excludeObjects);
                if (presetName != null)
                {
                    Setting.Properties.MergeOptions.CurrentExcludePreset = presetName;
                    presetNameExists = true;
                }
            }

            if (!presetNameExists)
            {
                Setting.Properties.MergeOptions.CurrentExcludePreset = null;
            }

            // The name may be null at this point when no preset matched.
            Setting.Properties.MergeOptions.AddPreset(Setting.Properties.MergeOptions.CurrentExcludePreset, excludeObjects);
            UpdatePresetButtonToolTip();
        }

        /// <summary>
        /// Appends checked and total leaf counts to each category label, rebuilt from Tag so
        /// suffixes do not pile up. For example, a category with one class holding 3 subclasses (1
        /// checked) and two childless classes (1 checked) shows "(2/5)".
        /// </summary>
        private void UpdateParentNodeText()
        {
            foreach (TreeNode categoryNode in excludeObjectList.Nodes)
            {
                try
                {
                    int categoryTotalCount = 0, categoryCheckedCount = 0;
                    foreach (TreeNode classNode in categoryNode.Nodes)
                    {
                        if (classNode.Nodes.Count > 0)
                        {
                            // GetNodeCount(false) counts only direct children, so each subclass is
                            // counted once.
                            categoryTotalCount += classNode.GetNodeCount(false);
                            foreach (TreeNode node in classNode.Nodes)
                            {
                                if (node.Checked)
                                {
                                    categoryCheckedCount++;
                                }
                            }

                            continue;
                        }

                        categoryTotalCount++;
                        if (classNode.Checked)
                        {
                            categoryCheckedCount++;
                        }
                    }

                    categoryNode.Text = categoryNode.Tag + string.Format(@" ({0}/{1})", categoryCheckedCount, categoryTotalCount);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Returns the first saved preset whose exclude list equals the given one, ignoring order
        /// and case, or null. The caller's list is sorted in place.
        /// </summary>
        private string FindPresetByExcludes(List<string> excludeObjects)
        {
            string presetName = null;

            var presets = Setting.Properties.MergeOptions.ExcludePresets;

            excludeObjects.Sort();

            foreach (var preset in presets)
            {
                var excludes = Setting.Properties.MergeOptions.GetExcludeObjects(preset)
                    .ToList();
                excludes.Sort();

                if (excludes.SequenceEqual(excludeObjects, StringComparer.OrdinalIgnoreCase))
                {
                    presetName = preset;
                    break;
                }
            }

            return presetName;
        }

        /// <summary>
        /// Reports the current size as preferred, so layout containers do not shrink or grow the
        /// panel to fit its contents.
        /// </summary>
        public override Size GetPreferredSize(Size proposedSize)
        {
            return Size;
        }

        #endregion Private Methods

        #region Component Designer generated code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // Disposes the designer container, which owns the context menu and the tooltip.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the three group boxes in a three-column table: exclude options at column 0,
        /// model merge at 1 and material merge at 2. The merge-mode combo starts with the Proxy and
        /// xRef items only; ModelsPanel_ParentChanged adds the rest.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.contextMenuExcludePresets = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripMenuItemExcludeDefault = new Prinotix.Forms.ToolStripButtonsMenuItem();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripMenuItemSaveExcludePreset = new System.Windows.Forms.ToolStripMenuItem();
            this.ScrollPanel = new Prinotix.Forms.TableLayoutPanelEx();
            this.materialMergeGroupBox = new Prinotix.Forms.GroupBox();
            this.chkUseExistingMat = new Prinotix.Forms.RadioButton();
            this.chkReplaceExistingMat = new Prinotix.Forms.RadioButton();
            this.chkRenameNewMat = new Prinotix.Forms.RadioButton();
            this.chkShowDialog = new Prinotix.Forms.RadioButton();
            this.groupBox2 = new Prinotix.Forms.GroupBox();
            this.btnExcludeDefault = new Prinotix.Forms.Button();
            this.btnCustomExcludeExpression = new Prinotix.Forms.CheckBox();
            this.chkExcludeShapes = new Prinotix.Forms.CheckBox();
            this.chkExcludeHidden = new Prinotix.Forms.CheckBox();
            this.excludeComboBox = new Prinotix.Forms.ComboBoxWithControl();
            this.mergeOptionsGroupBox = new Prinotix.Forms.GroupBox();
            this.XrefMergeOptions = new Prinotix.Forms.Button();
            this.chkProxyFileReUse = new Prinotix.Forms.CheckBox();
            this.chkProxyPlace = new Prinotix.Forms.CheckBox();
            this.mergeXrefOrProxyComboBox = new Prinotix.Forms.ComboBoxEx();
            this.excludeObjectList = new Prinotix.Forms.ShellControls.ShellTreeView();
            this.toolTip1 = new Prinotix.Forms.ToolTipAdvanced(this.components);
            this.contextMenuExcludePresets.SuspendLayout();
            this.ScrollPanel.SuspendLayout();
            this.materialMergeGroupBox.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.mergeOptionsGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // contextMenuExcludePresets
            // 
            this.contextMenuExcludePresets.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItemExcludeDefault,
            this.toolStripSeparator4,
            this.toolStripMenuItemSaveExcludePreset});
            this.contextMenuExcludePresets.Name = "contextMenuExcludePresets";
            this.contextMenuExcludePresets.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            this.contextMenuExcludePresets.ShowCheckMargin = true;
            this.contextMenuExcludePresets.ShowImageMargin = false;
            this.contextMenuExcludePresets.Size = new System.Drawing.Size(168, 54);
            this.contextMenuExcludePresets.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuExcludePresets_Opening);
            // 
            // toolStripMenuItemExcludeDefault
            // 
            this.toolStripMenuItemExcludeDefault.CheckOnClick = true;
            this.toolStripMenuItemExcludeDefault.Name = "toolStripMenuItemExcludeDefault";
            this.toolStripMenuItemExcludeDefault.Size = new System.Drawing.Size(168, 22);
            this.toolStripMenuItemExcludeDefault.Text = "Default Preset";
            this.toolStripMenuItemExcludeDefault.UseEditButton = false;
            this.toolStripMenuItemExcludeDefault.UseRemoveButton = false;
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(164, 6);
            // 
            // toolStripMenuItemSaveExcludePreset
            // 
            this.toolStripMenuItemSaveExcludePreset.Name = "toolStripMenuItemSaveExcludePreset";
            this.toolStripMenuItemSaveExcludePreset.Size = new System.Drawing.Size(147, 22);
            this.toolStripMenuItemSaveExcludePreset.Text = "Save as Preset";
            // 
            // ScrollPanel
            // 
            this.ScrollPanel.AutoSize = true;
            this.ScrollPanel.ColumnCount = 3;
            this.ScrollPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 33.33333F));
            this.ScrollPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 33.33333F));
            this.ScrollPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 33.33333F));
            this.ScrollPanel.Controls.Add(this.materialMergeGroupBox, 2, 0);
            this.ScrollPanel.Controls.Add(this.groupBox2, 0, 0);
            this.ScrollPanel.Controls.Add(this.mergeOptionsGroupBox, 1, 0);
            this.ScrollPanel.Dock = System.Windows.Forms.DockStyle.Left;
            this.ScrollPanel.Location = new System.Drawing.Point(0, 0);
            this.ScrollPanel.Margin = new System.Windows.Forms.Padding(2);
            this.ScrollPanel.Name = "ScrollPanel";
            this.ScrollPanel.RowCount = 1;
            this.ScrollPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.ScrollPanel.Size = new System.Drawing.Size(726, 118);
            this.ScrollPanel.TabIndex = 1;
            // 
            // materialMergeGroupBox
            // 
            this.materialMergeGroupBox.Controls.Add(this.chkUseExistingMat);
            this.materialMergeGroupBox.Controls.Add(this.chkReplaceExistingMat);
            this.materialMergeGroupBox.Controls.Add(this.chkRenameNewMat);
            this.materialMergeGroupBox.Controls.Add(this.chkShowDialog);
            this.materialMergeGroupBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.materialMergeGroupBox.Location = new System.Drawing.Point(490, 6);
            this.materialMergeGroupBox.Margin = new System.Windows.Forms.Padding(6);
            this.materialMergeGroupBox.Name = "materialMergeGroupBox";
            this.materialMergeGroupBox.Size = new System.Drawing.Size(230, 106);
            this.materialMergeGroupBox.TabIndex = 1;
            this.materialMergeGroupBox.TabStop = false;
            this.materialMergeGroupBox.Text = "Material Merge Options:";
            // 
            // chkUseExistingMat
            // 
            this.chkUseExistingMat.Location = new System.Drawing.Point(6, 18);
            this.chkUseExistingMat.Name = "chkUseExistingMat";
            this.chkUseExistingMat.Size = new System.Drawing.Size(186, 18);
            this.chkUseExistingMat.TabIndex = 0;
            this.chkUseExistingMat.Text = "Use Scene Material";
            // 
            // chkReplaceExistingMat
            // 
            this.chkReplaceExistingMat.Location = new System.Drawing.Point(6, 36);
            this.chkReplaceExistingMat.Name = "chkReplaceExistingMat";
            this.chkReplaceExistingMat.Size = new System.Drawing.Size(186, 18);
            this.chkReplaceExistingMat.TabIndex = 2;
            this.chkReplaceExistingMat.Text = "Use Merged Material";
            // 
            // chkRenameNewMat
            // 
            this.chkRenameNewMat.Location = new System.Drawing.Point(6, 54);
            this.chkRenameNewMat.Name = "chkRenameNewMat";
            this.chkRenameNewMat.Size = new System.Drawing.Size(186, 18);
            this.chkRenameNewMat.TabIndex = 0;
            this.chkRenameNewMat.Text = "Auto-Rename Merged Material";
            // 
            // chkShowDialog
            // 
            this.chkShowDialog.Location = new System.Drawing.Point(6, 72);
            this.chkShowDialog.Name = "chkShowDialog";
            this.chkShowDialog.Size = new System.Drawing.Size(186, 18);
            this.chkShowDialog.TabIndex = 3;
            this.chkShowDialog.Text = "Show Dialog";
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.btnExcludeDefault);
            this.groupBox2.Controls.Add(this.btnCustomExcludeExpression);
            this.groupBox2.Controls.Add(this.chkExcludeShapes);
            this.groupBox2.Controls.Add(this.chkExcludeHidden);
            this.groupBox2.Controls.Add(this.excludeComboBox);
            this.groupBox2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBox2.Location = new System.Drawing.Point(6, 6);
            this.groupBox2.Margin = new System.Windows.Forms.Padding(6);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(230, 106);
            this.groupBox2.TabIndex = 1;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Exclude:";
            // 
            // btnExcludeDefault
            // 
            this.btnExcludeDefault.Location = new System.Drawing.Point(202, 63);
            this.btnExcludeDefault.Name = "btnExcludeDefault";
            this.btnExcludeDefault.Size = new System.Drawing.Size(20, 20);
            this.btnExcludeDefault.TabIndex = 3;
            this.btnExcludeDefault.Text = "P";
            this.toolTip1.SetToolTip(this.btnExcludeDefault, "Exclude Presets");
            // 
            // btnCustomExcludeExpression
            // 
            this.btnCustomExcludeExpression.Appearance = System.Windows.Forms.Appearance.Button;
            this.btnCustomExcludeExpression.AutoCheck = false;
            this.btnCustomExcludeExpression.Location = new System.Drawing.Point(145, 41);
            this.btnCustomExcludeExpression.Name = "btnCustomExcludeExpression";
            this.btnCustomExcludeExpression.Size = new System.Drawing.Size(77, 18);
            this.btnCustomExcludeExpression.TabIndex = 4;
            this.btnCustomExcludeExpression.Text = "Custom";
            // 
            // chkExcludeShapes
            // 
            this.chkExcludeShapes.AutoSize = true;
            this.chkExcludeShapes.Location = new System.Drawing.Point(6, 41);
            this.chkExcludeShapes.Name = "chkExcludeShapes";
            this.chkExcludeShapes.Size = new System.Drawing.Size(142, 18);
            this.chkExcludeShapes.TabIndex = 2;
            this.chkExcludeShapes.Text = "Shapes (not renderable)";
            // 
            // chkExcludeHidden
            // 
            this.chkExcludeHidden.AutoSize = true;
            this.chkExcludeHidden.Location = new System.Drawing.Point(6, 18);
            this.chkExcludeHidden.Name = "chkExcludeHidden";
            this.chkExcludeHidden.Size = new System.Drawing.Size(177, 18);
            this.chkExcludeHidden.TabIndex = 0;
            this.chkExcludeHidden.Text = "Hidden/Frozen/Not Renderable";
            // 
            // excludeComboBox
            // 
            this.excludeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.excludeComboBox.DroppedDown = false;
            this.excludeComboBox.Location = new System.Drawing.Point(6, 64);
            this.excludeComboBox.Name = "excludeComboBox";
            this.excludeComboBox.Size = new System.Drawing.Size(182, 20);
            this.excludeComboBox.TabIndex = 4;
            this.excludeComboBox.Text = "Exclude Objects by Class";
            // 
            // mergeOptionsGroupBox
            // 
            this.mergeOptionsGroupBox.Controls.Add(this.XrefMergeOptions);
            this.mergeOptionsGroupBox.Controls.Add(this.chkProxyFileReUse);
            this.mergeOptionsGroupBox.Controls.Add(this.chkProxyPlace);
            this.mergeOptionsGroupBox.Controls.Add(this.mergeXrefOrProxyComboBox);
            this.mergeOptionsGroupBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mergeOptionsGroupBox.Location = new System.Drawing.Point(248, 6);
            this.mergeOptionsGroupBox.Margin = new System.Windows.Forms.Padding(6);
            this.mergeOptionsGroupBox.Name = "mergeOptionsGroupBox";
            this.mergeOptionsGroupBox.Size = new System.Drawing.Size(230, 106);
            this.mergeOptionsGroupBox.TabIndex = 0;
            this.mergeOptionsGroupBox.TabStop = false;
            this.mergeOptionsGroupBox.Text = "Model Merge Options:";
            // 
            // XrefMergeOptions
            // 
            this.XrefMergeOptions.Location = new System.Drawing.Point(6, 64);
            this.XrefMergeOptions.Name = "XrefMergeOptions";
            this.XrefMergeOptions.Size = new System.Drawing.Size(208, 20);
            this.XrefMergeOptions.TabIndex = 4;
            this.XrefMergeOptions.Text = "xRef options";
            // 
            // chkProxyFileReUse
            // 
            this.chkProxyFileReUse.AutoSize = true;
            this.chkProxyFileReUse.Location = new System.Drawing.Point(6, 41);
            this.chkProxyFileReUse.Name = "chkProxyFileReUse";
            this.chkProxyFileReUse.Size = new System.Drawing.Size(137, 18);
            this.chkProxyFileReUse.TabIndex = 5;
            this.chkProxyFileReUse.Text = "Use Existing Proxy-File";
            // 
            // chkProxyPlace
            // 
            this.chkProxyPlace.AutoSize = true;
            this.chkProxyPlace.Location = new System.Drawing.Point(6, 17);
            this.chkProxyPlace.MinimumSize = new System.Drawing.Size(18, 18);
            this.chkProxyPlace.Name = "chkProxyPlace";
            this.chkProxyPlace.Size = new System.Drawing.Size(18, 18);
            this.chkProxyPlace.TabIndex = 6;
            // 
            // mergeXrefOrProxyComboBox
            // 
            this.mergeXrefOrProxyComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.mergeXrefOrProxyComboBox.Items.AddRange(new object[] {
            "Merge as Proxy",
            "Merge as xRef Objects"});
            this.mergeXrefOrProxyComboBox.Location = new System.Drawing.Point(26, 17);
            this.mergeXrefOrProxyComboBox.Name = "mergeXrefOrProxyComboBox";
            this.mergeXrefOrProxyComboBox.Size = new System.Drawing.Size(188, 21);
            this.mergeXrefOrProxyComboBox.TabIndex = 7;
            // 
            // excludeObjectList
            // 
            this.excludeObjectList.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.excludeObjectList.CheckBoxes = true;
            this.excludeObjectList.Cursor = System.Windows.Forms.Cursors.Arrow;
            this.excludeObjectList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.excludeObjectList.Indent = 16;
            this.excludeObjectList.ItemHeight = 18;
            this.excludeObjectList.LineColor = System.Drawing.Color.Empty;
            this.excludeObjectList.Location = new System.Drawing.Point(0, 0);
            this.excludeObjectList.Name = "excludeObjectList";
            this.excludeObjectList.Size = new System.Drawing.Size(121, 100);
            this.excludeObjectList.TabIndex = 0;
            // 
            // toolTip1
            // 
            this.toolTip1.MaxWidth = 0;
            this.toolTip1.ShowShadows = false;
            // 
            // ModelsPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.Controls.Add(this.ScrollPanel);
            this.Name = "ModelsPanel";
            this.Padding = new System.Windows.Forms.Padding(0, 0, 0, 6);
            this.Size = new System.Drawing.Size(739, 124);
            this.contextMenuExcludePresets.ResumeLayout(false);
            this.ScrollPanel.ResumeLayout(false);
            this.materialMergeGroupBox.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.mergeOptionsGroupBox.ResumeLayout(false);
            this.mergeOptionsGroupBox.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion Component Designer generated code

        #region Properties (ICategoryType)

        /// <summary>
        /// Explicit ICategoryType.Visible passes straight through to the control's own Visible
        /// property.
        /// </summary>
        bool ICategoryType.Visible
        {
            get { return Visible; }
            set { Visible = value; }
        }
        #endregion Properties (ICategoryType)
    }
}
