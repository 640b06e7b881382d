/*
 * A panel that edits the model-merge options stored in an IniSetting: object exclusions, whether
 * merged models are placed as proxy, XRef or another reference type, and how material name clashes
 * are handled. The material radios are restored in the constructor, and everything else is loaded
 * the first time the panel becomes visible. At that point MaxScript queries decide which placement
 * entries are usable, and most handlers are attached only after the initial values are set, so
 * that loading does not write back. Each later user change writes straight to IniSetting.
 * File-open and renderer-change notifications re-check proxy support and are unsubscribed when the
 * handle is destroyed or the notification source is disposed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Prinotix.MaxBindings;
using Prinotix.MaxOps;
using Prinotix.Forms;
using Prinotix.Forms.ShellControls;
using Prinotix.Manager.Settings;
using Prinotix.MaxBindings.Plugin;

namespace Prinotix.Manager.Controls
{ 
    /// <summary>
    /// 模型选项控制板
    /// </summary>
    public sealed class ModelsPanel : UserControl, ICategoryType
    {


        #region Fields


        /// <summary>
        /// Guards the one-time setup in OnVisibleChanged. It is never reset, so showing the panel
        /// again does not add the extra combo items a second time or attach the handlers twice.
        /// </summary>
        private bool _isInitPanel;


        /// <summary>
        /// Owns toolTip1, which is created with this container and released in Dispose.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// 模型合并选项组
        /// </summary>
        private Prinotix.Forms.GroupBox mergeOptionsGroupBox;
        /// <summary>
        /// Used here only for the tooltip on btnExcludeDefault.
        /// </summary>
        private ToolTipAdvanced toolTip1;
        /// <summary>
        /// Hosts the exclusion controls: the three checkboxes, the exclude-by-class combo and the
        /// defaults button.
        /// </summary>
        private Prinotix.Forms.GroupBox groupBox2;
        /// <summary>
        /// 合并为代理复选框
        /// </summary>
        public Prinotix.Forms.CheckBox chkProxyPlace;
        /// <summary>
        /// 合并成代理或Xref
        /// </summary>
        private Prinotix.Forms.ComboBox mergeXrefOrProxyComboBox;
        /// <summary>
        /// 重用现有代理复选框
        /// </summary>
        private Prinotix.Forms.CheckBox chkProxyFileReUse;
        /// <summary>
        /// 外部参考合并选项按钮
        /// </summary>
        private Prinotix.Forms.Button XrefMergeOptions;
        /// <summary>
        /// 排除形状复选框
        /// </summary>
        private Prinotix.Forms.CheckBox chkExcludeShapes;

        /// <summary>
        /// 排除相机复选框
        /// </summary>
        private Prinotix.Forms.CheckBox chkExcludeCameras;

        /// <summary>
        /// 排除隐藏复选框
        /// </summary>
        private Prinotix.Forms.CheckBox chkExcludeHidden;

        /// <summary>
        /// 恢复默认排除对象按钮
        /// </summary>
        private Prinotix.Forms.Button btnExcludeDefault;
        /// <summary>
        /// 按类排除对象列表
        /// </summary>
        private Prinotix.Forms.ScrollControls.ScrollTreeView excludeObjectList;
        /// <summary>
        /// 按类排除对象下拉菜单
        /// </summary>
        private Prinotix.Forms.ComboBox excludeComboBox;
        /// <summary>
        /// 材质合并选项组
        /// </summary>
        private Prinotix.Forms.GroupBox materialMergeGroupBox;
        /// <summary>
        /// 使用现有材质
        /// </summary>
        private System.Windows.Forms.RadioButton chkUseExistingMat;
        /// <summary>
        /// 使用合并
        /// </summary>
        private System.Windows.Forms.RadioButton chkReplaceExistingMat;
        /// <summary>
        /// 自动重命名
        /// </summary>
        private System.Windows.Forms.RadioButton chkRenameNewMat;

        #endregion




        #region Constructors


        /// <summary>
        /// IniSetting must be assigned before ApplySettings, which reads MaterialMerge from it.
        /// Only the material radios are restored here; the other controls wait until the panel is
        /// first shown.
        /// </summary>
        public ModelsPanel(IniSetting iniSetting)
        {
            this.IniSetting = iniSetting;
            InitializeComponent();
            ApplySettings();
        }


        #endregion

        /// <summary>
        /// Maps the stored MaterialMerge value to a radio by its position in
        /// materialMergeGroupBox.Controls, which is 0, 1, 2 in the order the designer added them.
        /// The handlers are attached after the radio is checked so that restoring does not write
        /// the value back.
        /// </summary>
        private void ApplySettings()
        {
            if (CustomControls.IsInDesignMode())
                return;
            // A stored value of 3 selects the third radio (index 2). Any value at or beyond the
            // radio count is clamped to the last radio.
            int _index = (int)this.IniSetting.MaterialMerge;
            if (_index == 3)
                _index = 2;
            if (this.materialMergeGroupBox.Controls.Count <= _index)
                _index = this.materialMergeGroupBox.Controls.Count - 1;

            // A child that is not a Prinotix.Forms.RadioButton yields null here, and the exception
            // below is raised.
            var _currentRadio = this.materialMergeGroupBox.Controls[_index] as Prinotix.Forms.RadioButton;

            if (_currentRadio == null)
                throw new System.NullReferenceException("模型合并的错误选项");
            _currentRadio.Checked = true;
            foreach (var child in this.materialMergeGroupBox.Controls)
            {
                ((System.Windows.Forms.RadioButton)child).CheckedChanged += MergeOptions_CheckedChanged;
            }
        }

        /// <summary>
        /// Shared with the caller that built the panel; every handler writes its changes into this
        /// object.
        /// </summary>
        public IniSetting IniSetting { get; private set; }

        /// <summary>
        /// Reports this panel to the category host as the Separate tree-view type.
        /// </summary>
        public TreeViewType Type
        {
            get { return TreeViewType.Separate; }
        }

        #region EventHandlers

        /// <summary>
        /// Fires for both the radio that was unchecked and the one that was checked; only the newly
        /// checked one writes. This is the reverse of ApplySettings: index 2 is stored as 3, so
        /// clicking the third radio stores MaterialMerge 3.
        /// </summary>
        private void MergeOptions_CheckedChanged(object sender, EventArgs e)
        {
            System.Windows.Forms.RadioButton _currentRadio = (System.Windows.Forms.RadioButton)sender;
            if (_currentRadio.Checked == false)
                return;
            int _index = this.materialMergeGroupBox.Controls.IndexOf(_currentRadio);
            if (_index == 2)
                _index = 3;
            IniSetting.MaterialMerge = (MaterialMerge)(_index);
        }

        /// <summary>
        /// Does the deferred setup on the first time the panel is visible outside the designer. The
        /// checkboxes are loaded before their handlers are attached, so these assignments do not
        /// reach IniSetting.
        /// </summary>
        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            if (CustomControls.IsInDesignMode())
                return;
            if (_isInitPanel == false && this.Visible == true)
            {
                _isInitPanel = true;
                chkExcludeShapes.Checked = IniSetting.ExcludeShapes;
                chkExcludeHidden.Checked = IniSetting.ExcludeHidden;
                chkExcludeCameras.Checked = IniSetting.ExcludeCameras;
                chkProxyFileReUse.Checked = IniSetting.ProxyFileUse;
                ModelMerge _iniMeger = IniSetting.MergeOptionsModel;

                int _index;
                // Appends two entries after the designer's two, so the combo positions are 0
                // proxy, 1 XRef, 2 ProxSi and 3 SmartRefs. ItemIndex and ModelMerge are cast to
                // each other throughout, so these positions must match the enum values.
                _index = mergeXrefOrProxyComboBox.Items.Add("Merge as Sini ProxSi");
                // If the ProxSi class is missing, its entry is greyed out and a stored ProxSi
                // choice falls back to Proxy. The fallback is local only; IndexChanged is not
                // attached yet, so the setting itself is not rewritten here.
                if (MaxScript.OnExecuteMaxScript<bool>(@"classOf ProxSi == GeometryClass", Product.Plugin.Sini) == false)
                {
                    mergeXrefOrProxyComboBox.DropDown.Items[_index].Enabled = false;
                    if (_iniMeger == ModelMerge.ProxSi)
                        _iniMeger = ModelMerge.Proxy;
                }
                // Same check for SmartRefs; a stored SmartRefs choice falls back to XRef.
                bool _isSmartRefExist = MaxScript.OnExecuteMaxScript<bool>("classOf SmartRefs == Interface", Product.Plugin.Sini);
                _index = mergeXrefOrProxyComboBox.Items.Add("Merge as SmartRefs");
                if (_isSmartRefExist == false)
                {
                    mergeXrefOrProxyComboBox.DropDown.Items[_index].Enabled = false;
                    if (_iniMeger == ModelMerge.SmartRefs)
                        _iniMeger = ModelMerge.XRef;
                }

                mergeXrefOrProxyComboBox.ItemIndex = (int)_iniMeger;

                // Runs before chkProxyPlace is loaded, so it uses the checkbox's designer state.
                // The assignment of chkProxyPlace.Checked below re-evaluates it through the
                // handler whenever the stored value differs.
                SetProxyFileUseEnabled(_iniMeger);
                chkExcludeShapes.CheckedChanged += Exclude_CheckedChanged;
                chkExcludeHidden.CheckedChanged += Exclude_CheckedChanged;
                chkExcludeCameras.CheckedChanged += Exclude_CheckedChanged;
                chkProxyPlace.CheckedChanged += MergeXrefOrProxy_CheckedChanged;
                chkProxyFileReUse.CheckedChanged += MergeXrefOrProxy_CheckedChanged;
                XrefMergeOptions.Click += XrefMergeOptions_Click;
                // Assigned after MergeXrefOrProxy_CheckedChanged is attached, so a change here
                // runs that handler. Enabled is still set explicitly on the next line because the
                // handler does not run when the value is unchanged.
                chkProxyPlace.Checked = IniSetting.ProxyPlace;
                mergeXrefOrProxyComboBox.Enabled = chkProxyPlace.Checked;
                // Attached last, so the ItemIndex set during setup and any fallback inside the
                // checkbox handler do not pass through IndexChanged.
                mergeXrefOrProxyComboBox.IndexChanged += MergeXrefOrProxy_IndexChanged;

                excludeObjectList.BeforeSelect += excludeObjectList_BeforeSelect;
                excludeObjectList.NodeMouseClick += excludeObjectList_NodeMouseClick;
                excludeObjectList.AfterExpand += SetDropDownHeight;
                excludeObjectList.AfterCollapse += SetDropDownHeight;
                excludeComboBox.DropDown.VisibleChanged += SetDropDownHeight;

                excludeComboBox.DropDown.VisibleChanged += this.DropDown_VisibleChanged;
                btnExcludeDefault.Click += this.ExcludeDefault_Click;
                // These subscriptions outlive the panel unless they are removed; see
                // OnHandleDestroyed and Instance_Disposing.
                Scene.FilePostOpen += UpdateMergeProxyOption;
                MaxNotifications.Instance.RendererChanged += UpdateMergeProxyOption;
                MaxNotifications.Instance.Disposing += this.Instance_Disposing;

                // Called without reset, so the tree is only appended to. The tree is empty at this
                // point because this block runs once.
                FillObjectsList();
            }
        }

        /// <summary>
        /// Detaches from the scene and renderer notifications before the window goes away, so those
        /// events no longer reach a dead panel.
        /// </summary>
        protected override void OnHandleDestroyed(EventArgs e)
        {
            UnSubscribeMaxNotificationListener();
            base.OnHandleDestroyed(e);
        }

        /// <summary>
        /// Detaches itself first, then the other listeners, while the notification instance is
        /// still reachable.
        /// </summary>
        void Instance_Disposing(object sender, EventArgs e)
        {
            MaxNotifications.Instance.Disposing -= this.Instance_Disposing;
            UnSubscribeMaxNotificationListener();
        }

        private void UnSubscribeMaxNotificationListener()
        {
            // MaxNotifications.Instance is read only while it is not disposed.
            if (!MaxNotifications.IsDisposed)
            {
                Scene.FilePostOpen -= UpdateMergeProxyOption;
                MaxNotifications.Instance.RendererChanged -= UpdateMergeProxyOption;
            }
        }
        #region MergeXRefOrProxy

        /// <summary>
        /// Shared by the FilePostOpen and RendererChanged notifications and by
        /// SetProxyFileUseEnabled. chkProxyFileReUse is enabled only when placement is on and Proxy
        /// is chosen, so this moves the selection from proxy (0) to XRef (1) only in that state and
        /// only if the renderer lacks proxy support.
        /// </summary>
        private void UpdateMergeProxyOption(object sender, EventArgs e)
        {
            if (this.IsDisposed)
                return;

            if (chkProxyFileReUse.Enabled && this.mergeXrefOrProxyComboBox.ItemIndex == 0 &&
                this.IniSetting.RendererSupportProxy == false)
            {
                this.mergeXrefOrProxyComboBox.ItemIndex = 1;
            }
        }

        /// <summary>
        /// Order matters: chkProxyFileReUse.Enabled is set before UpdateMergeProxyOption, which
        /// reads it. The local named noPlace holds chkProxyPlace.Checked.
        /// </summary>
        private void SetProxyFileUseEnabled(ModelMerge mergeOption)
        {
            if (this.IsDisposed)
                return;

            var noPlace = chkProxyPlace.Checked;
            this.chkProxyFileReUse.Enabled = noPlace && mergeOption == ModelMerge.Proxy;
            UpdateMergeProxyOption(null, EventArgs.Empty);

            // The XRef options button is usable only while placement is on and XRef is chosen.
            this.XrefMergeOptions.Enabled = noPlace && mergeOption == ModelMerge.XRef;
        }

        /// <summary>
        /// Stores the chosen placement first, then checks it. Choosing Proxy while the current
        /// renderer has no proxy generator lists the renderers that can generate one, shows them in
        /// a message box and switches the combo to XRef.
        /// </summary>
        private void MergeXrefOrProxy_IndexChanged(object sender, EventArgs e)
        {
            var index = (ModelMerge)this.mergeXrefOrProxyComboBox.ItemIndex;
            IniSetting.MergeOptionsModel = index;

            var currentRenderer = PluginManager.Renderer.CurrentRenderer;

            //判断是否方合并为代理
            //会弹出警告框
            if (index == ModelMerge.Proxy && (currentRenderer.Proxy == null || currentRenderer.Proxy.CanGenerate == false ))
            {
                var _str =
                    @"代理不支持当前渲染器" + "\n" +
                    @"请使用下一个渲染器中的一个:" + "\n";

                foreach (var renderer in PluginManager.Instance.Renderers)
                {
                    // A renderer for which HasParent is true is left out of the list, even if it
                    // can generate proxies.
                    if(PluginManager.Renderer.HasParent(renderer) == false)
                    if (renderer.Proxy != null && renderer.Proxy.CanGenerate == true)
                    {
                        _str += "\t" + renderer.DisplayName + "\n"; 
                    }
                }

                MessageBox.Show(this, _str, "合并为代理", MessageBoxButtons.OK, MessageBoxIcon.Hand);

                /*选择Xref*/
                this.mergeXrefOrProxyComboBox.ItemIndex = 1;
                // Skips SetProxyFileUseEnabled for the rejected Proxy choice.
                return;
            }

            SetProxyFileUseEnabled(index);

        }

        #endregion

        #region Exclude


        /// <summary>
        /// Routes each exclusion checkbox to its own IniSetting flag. A sender that matches none of
        /// the three does nothing.
        /// </summary>
        private void Exclude_CheckedChanged(object sender, EventArgs e)
        {
            System.Windows.Forms.CheckBox _currentChk = (System.Windows.Forms.CheckBox)sender;
            if (_currentChk == this.chkExcludeShapes)
            {
                IniSetting.ExcludeShapes = _currentChk.Checked;
                return;
            }
            else if (_currentChk == this.chkExcludeHidden)
            {
                IniSetting.ExcludeHidden = _currentChk.Checked;
                return;
            }
            else if (_currentChk == this.chkExcludeCameras)
            {
                IniSetting.ExcludeCameras = _currentChk.Checked;
                return;
            }
        }

        #endregion

        #region Merge


        /// <summary>
        /// Handles both the placement checkbox and the proxy-reuse checkbox. Turning placement on
        /// with Proxy selected under a renderer that cannot generate proxies switches to XRef. The
        /// setting is written here directly, because IndexChanged may not be attached yet during
        /// setup.
        /// </summary>
        private void MergeXrefOrProxy_CheckedChanged(object sender, EventArgs e)
        {
            System.Windows.Forms.CheckBox _currentChk = (System.Windows.Forms.CheckBox)sender;
            if (_currentChk == this.chkProxyPlace)
            {
                IniSetting.ProxyPlace = _currentChk.Checked;
                mergeXrefOrProxyComboBox.Enabled = _currentChk.Checked;

                ModelMerge _index = (ModelMerge)mergeXrefOrProxyComboBox.ItemIndex;

                if (_currentChk.Checked && _index == ModelMerge.Proxy)
                {
                    // proxy unsupported ?
                    var currentRenderer = PluginManager.Renderer.CurrentRenderer;
                    if (currentRenderer.Proxy == null || currentRenderer.Proxy.CanGenerate == false)
                    {
                        mergeXrefOrProxyComboBox.ItemIndex = 1;
                        IniSetting.MergeOptionsModel = ModelMerge.XRef;
                        return;
                    }

                    SetProxyFileUseEnabled(_index);
                    return;
                }

                SetProxyFileUseEnabled(_index);
                return;
            }
            else if (_currentChk == this.chkProxyFileReUse)
            {
                IniSetting.ProxyFileUse = _currentChk.Checked;
                return;
            }
        }

        /// <summary>
        /// Opens the MaxScript MergeXRefOptionsRollout dialog with the panel's form as owner.
        /// Nothing happens if the panel is not hosted on a form.
        /// </summary>
        private void XrefMergeOptions_Click(object sender, EventArgs e)
        {
            Form _parForm = this.FindForm();
            if (_parForm != null)
            {
                MaxScript.OnCreateDialog("MergeXRefOptionsRollout", (int)_parForm.Handle);
            }
        }

        #endregion

        #region ExcludeObjects


        /// <summary>
        /// With reset set, the tree is cleared and refilled from the MaxScript default-exclude
        /// call; otherwise the MaxScript list is appended. Script errors are only written to the
        /// console, leaving the tree as it was.
        /// </summary>
        private void FillObjectsList(bool reset = false)
        {
            string _str;
            if (reset == true)
            {
                excludeObjectList.Nodes.Clear();
                _str = "PrinotixExcludeList.SetDefaultExcludes()";
            }
            else
            {
                _str = "PrinotixExcludeList.FillObjectsList()";
            }

            try
            {
                TreeNode[] mainTreeViewObjects = MaxScript.OnExecuteMaxScript<TreeNode[]>(_str, Product.Plugin.Sini);
                if (mainTreeViewObjects != null) excludeObjectList.Nodes.AddRange(mainTreeViewObjects);
            }
            catch (Exception e)
            {
                Console.WriteLine("{0}\n{1}", e.Message, _str);
            }
            // The tooltip is built from the stored ExcludeObjects, not from the tree, so after a
            // reset it keeps the old list until the dropdown next closes.
            SetExcludeComboBoxTooltip(IniSetting.ExcludeObjects);
        }

        private void ExcludeDefault_Click(object sender, EventArgs e)
        {
            /*恢复到默认值并显示名称*/
            this.FillObjectsList(true);
        }

        /// <summary>
        /// Only resizes while the dropdown is open. It is 50 px when every root is collapsed and
        /// 210 px once any root is expanded.
        /// </summary>
        private void SetDropDownHeight(object sender, EventArgs e)
        {
            if (this.excludeComboBox.DropDown.Visible == false) return;
            var _height = 40;
            for (var i = 0; i < excludeObjectList.Nodes.Count; i++)
            {
                if (excludeObjectList.Nodes[i].IsExpanded)
                {
                    _height = 200;
                    break;
                }
            }
            excludeComboBox.DropDownHeight = _height + 10;
            excludeComboBox.DropDown.Height = _height + 10;
        }

        /// <summary>
        /// Cancelling selection keeps the tree check-only, with no highlighted node.
        /// </summary>
        private void excludeObjectList_BeforeSelect(object sender, TreeViewCancelEventArgs e)
        {
            e.Cancel = true;
        }

        /// <summary>
        /// Keeps a two-level tree consistent. Clicking a root's checkbox copies its state to its
        /// children. Clicking a child's checkbox checks the parent only when every sibling is
        /// checked, and unchecks it otherwise.
        /// </summary>
        private void excludeObjectList_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            /* only interested in checkbox clicking */
            if (excludeObjectList.HitTest(e.X, e.Y).Location != TreeViewHitTestLocations.StateImage) return;

            if (e.Node == null) return;

            /* Root node?  Check or uncheck all subobjects */
            if (e.Node.Level == 0)
            {
                foreach (TreeNode subNode in e.Node.Nodes) subNode.Checked = e.Node.Checked;
            }
            /* a sub object's checkbox was clicked.  Figure out if the root node should be "partially" checked or not */
            else
            {
                if (e.Node.Parent == null) return;
                bool allChecked = true;
                foreach (TreeNode subNode in e.Node.Parent.Nodes)
                {
                    if (!subNode.Checked)
                    {
                        allChecked = false;
                        break;
                    }
                }
                e.Node.Parent.Checked = allChecked;
            }
        }

        /// <summary>
        /// excludeObjects must not be null. Items are joined with ", " and a line break is inserted
        /// before the next item once the current line measures at least 300 px in the panel font,
        /// so a line can run past 300. Example: ["Box","Sphere","Teapot"] stays on one short line,
        /// "Box, Sphere, Teapot, ", and is trimmed to "Box, Sphere, Teapot".
        /// </summary>
        private void SetExcludeComboBoxTooltip(string[] excludeObjects)
        {
            if (excludeObjects.Length == 0)
            {
                excludeComboBox.ToolTip = string.Empty;
                return;
            }

            var _line1 = excludeObjects[0] + ", ";

            var _tooltip = string.Empty;
            for (int i = 1; i < excludeObjects.Length; i++)
            {
                if (TextRenderer.MeasureText(_line1, this.Font).Width >= 300)
                {
                    _tooltip += _line1 + "\n";
                    _line1 = string.Empty;
                }
                _line1 += excludeObjects[i] + ", ";
            }
            _tooltip += _line1;

            // TrimEnd removes every trailing comma and space character, not just the final
            // separator.
            _tooltip = _tooltip.TrimEnd(", ".ToCharArray());
            excludeComboBox.ToolTip = _tooltip;
        }

        /// <summary>
        /// Saves the exclusions when the dropdown closes: the text of each checked second-level
        /// node. Root nodes are not saved themselves.
        /// </summary>
        private void DropDown_VisibleChanged(object sender, EventArgs e)
        {
            if (excludeComboBox.DropDown.Visible == true)
                return;
            List<string> _list = new List<string>();
            for (int i = 0; i < this.excludeObjectList.Nodes.Count; i++)
            {
                try
                {
                    // GetNodeCount(true) counts all descendants, while only direct children are
                    // indexed. Any exception in a root's loop ends that root's scan without a
                    // message.
                    int _count = this.excludeObjectList.Nodes[i].GetNodeCount(true);
                    for (int j = 0; j < _count; j++)
                    {
                        if (this.excludeObjectList.Nodes[i].Nodes[j].Checked == false)
                            continue;
                        _list.Add(this.excludeObjectList.Nodes[i].Nodes[j].Text);
                    }
                }
                catch (System.Exception)
                { }

            }
            this.IniSetting.ExcludeObjects = _list.ToArray();
            this.SetExcludeComboBoxTooltip(_list.ToArray());
        }

        #endregion

        #endregion

        #region Component Designer generated code


        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // Releases the components container, which disposes toolTip1.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.mergeOptionsGroupBox = new Prinotix.Forms.GroupBox();
            this.XrefMergeOptions = new Prinotix.Forms.Button();
            this.chkProxyFileReUse = new Prinotix.Forms.CheckBox();
            this.chkProxyPlace = new Prinotix.Forms.CheckBox();
            this.excludeComboBox = new Prinotix.Forms.ComboBox();
            this.mergeXrefOrProxyComboBox = new Prinotix.Forms.ComboBox();
            this.excludeObjectList = new Prinotix.Forms.ScrollControls.ScrollTreeView();
            this.toolTip1 = new Prinotix.Forms.ToolTipAdvanced(this.components);
            this.btnExcludeDefault = new Prinotix.Forms.Button();
            this.groupBox2 = new Prinotix.Forms.GroupBox();
            this.chkExcludeShapes = new Prinotix.Forms.CheckBox();
            this.chkExcludeCameras = new Prinotix.Forms.CheckBox();
            this.chkExcludeHidden = new Prinotix.Forms.CheckBox();
            this.materialMergeGroupBox = new Prinotix.Forms.GroupBox();
            this.chkUseExistingMat = new Prinotix.Forms.RadioButton();
            this.chkReplaceExistingMat = new Prinotix.Forms.RadioButton();
            this.chkRenameNewMat = new Prinotix.Forms.RadioButton();
            this.mergeOptionsGroupBox.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // mergeOptionsGroupBox
            // 
            this.mergeOptionsGroupBox.Controls.Add(this.XrefMergeOptions);
            this.mergeOptionsGroupBox.Controls.Add(this.chkProxyFileReUse);
            this.mergeOptionsGroupBox.Controls.Add(this.chkProxyPlace);
            this.mergeOptionsGroupBox.Controls.Add(this.mergeXrefOrProxyComboBox);
            this.mergeOptionsGroupBox.Location = new System.Drawing.Point(198, 3);
            this.mergeOptionsGroupBox.Name = "mergeOptionsGroupBox";
            this.mergeOptionsGroupBox.Size = new System.Drawing.Size(164, 84);
            this.mergeOptionsGroupBox.TabIndex = 0;
            this.mergeOptionsGroupBox.TabStop = false;
            this.mergeOptionsGroupBox.Text = "模型合并选项:";
            // 
            // XrefMergeOptions
            // 
            this.XrefMergeOptions.Location = new System.Drawing.Point(6, 58);
            this.XrefMergeOptions.Name = "XrefMergeOptions";
            this.XrefMergeOptions.Size = new System.Drawing.Size(152, 20);
            this.XrefMergeOptions.TabIndex = 4;
            this.XrefMergeOptions.Text = "外部参考选项";
            this.XrefMergeOptions.UseVisualStyleBackColor = false;
            // 
            // chkProxyFileReUse
            // 
            this.chkProxyFileReUse.AutoSize = true;
            this.chkProxyFileReUse.Location = new System.Drawing.Point(6, 40);
            this.chkProxyFileReUse.Name = "chkProxyFileReUse";
            this.chkProxyFileReUse.Size = new System.Drawing.Size(132, 17);
            this.chkProxyFileReUse.TabIndex = 5;
            this.chkProxyFileReUse.Text = "使用现有代理文件";
            this.chkProxyFileReUse.UseVisualStyleBackColor = false;
            // 
            // chkProxyPlace
            // 
            this.chkProxyPlace.AutoSize = true;
            this.chkProxyPlace.Location = new System.Drawing.Point(6, 22);
            this.chkProxyPlace.Name = "chkProxyPlace";
            this.chkProxyPlace.TabIndex = 6;
            this.chkProxyPlace.UseVisualStyleBackColor = false;
            // 
            // excludeComboBox
            // 
            this.excludeComboBox.Location = new System.Drawing.Point(6, 58);
            this.excludeComboBox.Name = "excludeComboBox";
            this.excludeComboBox.Size = new System.Drawing.Size(158, 20);
            this.excludeComboBox.AddControl(this.excludeObjectList);
            this.excludeComboBox.Text = "按类排除对象";
            this.excludeComboBox.ToolTip = "按类排除对象";
            // 
            // mergeXrefOrProxyComboBox
            // 
            this.mergeXrefOrProxyComboBox.Location = new System.Drawing.Point(22, 18);
            this.mergeXrefOrProxyComboBox.Name = "MergeOptBox";
            this.mergeXrefOrProxyComboBox.Size = new System.Drawing.Size(136, 20);
            this.mergeXrefOrProxyComboBox.Items.AddRange(new string[] {
            "合并为代理",
            "合并为外部参考对象"});
            this.mergeXrefOrProxyComboBox.Text = "合并为代理";
            this.mergeXrefOrProxyComboBox.ToolTip = "合并为...";
            this.mergeXrefOrProxyComboBox.DropDownHeight = 44;
            // 
            // excludeObjectList
            // 
            this.excludeObjectList.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.excludeObjectList.CheckBoxes = true;
            this.excludeObjectList.Cursor = System.Windows.Forms.Cursors.Arrow;
            this.excludeObjectList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.excludeObjectList.Location = new System.Drawing.Point(0, 0);
            this.excludeObjectList.Name = "excludeObjectList";
            this.excludeObjectList.Size = new System.Drawing.Size(121, 97);
            this.excludeObjectList.TabIndex = 0;
            // 
            // btnExcludeDefault
            // 
            this.btnExcludeDefault.Location = new System.Drawing.Point(166, 57);
            this.btnExcludeDefault.Name = "btnExcludeDefault";
            this.btnExcludeDefault.Size = new System.Drawing.Size(20, 20);
            this.btnExcludeDefault.TabIndex = 3;
            this.btnExcludeDefault.Text = "D";
            this.toolTip1.SetToolTip(this.btnExcludeDefault, "将设置重置为默认值");
            this.btnExcludeDefault.UseVisualStyleBackColor = false;
            this.btnExcludeDefault.UseCompatibleTextRendering = true;

            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.btnExcludeDefault);
            this.groupBox2.Controls.Add(this.chkExcludeShapes);
            this.groupBox2.Controls.Add(this.chkExcludeCameras);
            this.groupBox2.Controls.Add(this.chkExcludeHidden);
            this.groupBox2.Controls.Add(this.excludeComboBox);
            this.groupBox2.Location = new System.Drawing.Point(2, 3);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(192, 84);
            this.groupBox2.TabIndex = 1;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "排除:";
            // 
            // chkExcludeShapes
            // 
            this.chkExcludeShapes.AutoSize = true;
            this.chkExcludeShapes.Location = new System.Drawing.Point(6, 18);
            this.chkExcludeShapes.Name = "chkExcludeShapes";
            this.chkExcludeShapes.Size = new System.Drawing.Size(139, 17);
            this.chkExcludeShapes.TabIndex = 2;
            this.chkExcludeShapes.Text = "形状(不可渲染)";
            this.chkExcludeShapes.UseVisualStyleBackColor = false;
            // 
            // chkExcludeCameras
            // 
            this.chkExcludeCameras.AutoSize = true;
            this.chkExcludeCameras.Location = new System.Drawing.Point(112, 38);
            this.chkExcludeCameras.Name = "chkExcludeCameras";
            this.chkExcludeCameras.Size = new System.Drawing.Size(67, 17);
            this.chkExcludeCameras.TabIndex = 1;
            this.chkExcludeCameras.Text = "相机";
            this.chkExcludeCameras.UseVisualStyleBackColor = false;
            // 
            // chkExcludeHidden
            // 
            this.chkExcludeHidden.AutoSize = true;
            this.chkExcludeHidden.Location = new System.Drawing.Point(6, 38);
            this.chkExcludeHidden.Name = "chkExcludeHidden";
            this.chkExcludeHidden.Size = new System.Drawing.Size(98, 17);
            this.chkExcludeHidden.TabIndex = 0;
            this.chkExcludeHidden.Text = "隐藏&&冻结";
            this.chkExcludeHidden.UseVisualStyleBackColor = false;
            // 
            // materialMergeGroupBox
            // 
            this.materialMergeGroupBox.Controls.Add(this.chkUseExistingMat);
            this.materialMergeGroupBox.Controls.Add(this.chkReplaceExistingMat);
            this.materialMergeGroupBox.Controls.Add(this.chkRenameNewMat);
            this.materialMergeGroupBox.Location = new System.Drawing.Point(365, 3);
            this.materialMergeGroupBox.Name = "materialMergeGroupBox";
            this.materialMergeGroupBox.Size = new System.Drawing.Size(186, 84);
            this.materialMergeGroupBox.TabIndex = 1;
            this.materialMergeGroupBox.TabStop = false;
            this.materialMergeGroupBox.Text = "材质合并选项:";
            // 
            // chkUseExistingMat
            // 
            this.chkUseExistingMat.Location = new System.Drawing.Point(6, 16);
            this.chkUseExistingMat.Name = "chkUseExistingMat";
            this.chkUseExistingMat.Size = new System.Drawing.Size(161, 18);
            this.chkUseExistingMat.TabIndex = 0;
            this.chkUseExistingMat.Text = "使用场景材质";
            this.chkUseExistingMat.UseVisualStyleBackColor = false;
            // 
            // chkReplaceExistingMat
            // 
            this.chkReplaceExistingMat.Location = new System.Drawing.Point(6, 36);
            this.chkReplaceExistingMat.Name = "chkReplaceExistingMat";
            this.chkReplaceExistingMat.Size = new System.Drawing.Size(175, 18);
            this.chkReplaceExistingMat.TabIndex = 2;
            this.chkReplaceExistingMat.Text = "使用合并材质";
            this.chkReplaceExistingMat.UseVisualStyleBackColor = false;
            // 
            // chkRenameNewMat
            // 
            this.chkRenameNewMat.Location = new System.Drawing.Point(6, 56);
            this.chkRenameNewMat.Name = "chkRenameNewMat";
            this.chkRenameNewMat.Size = new System.Drawing.Size(178, 18);
            this.chkRenameNewMat.TabIndex = 0;
            this.chkRenameNewMat.Text = "自动重命名合并材质";
            this.chkRenameNewMat.UseVisualStyleBackColor = false;
            // 
            // ModelsPanel
            // 
            this.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.Controls.Add(this.materialMergeGroupBox);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.mergeOptionsGroupBox);
            this.Name = "ModelsPanel";
            this.Size = new System.Drawing.Size(683, 90);
            this.AutoSize = true;
            this.mergeOptionsGroupBox.ResumeLayout(false);
            this.mergeOptionsGroupBox.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.materialMergeGroupBox.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        #region ICategoryType 成员

        /// <summary>
        /// Explicit interface member that forwards to the control's own Visible, so setting it
        /// through ICategoryType can trigger the first-show setup in OnVisibleChanged.
        /// </summary>
        bool ICategoryType.Visible
        {
            get
            {
                return this.Visible;
            }
            set
            {
                this.Visible = value;
            }
        }

        #endregion
    }
}
