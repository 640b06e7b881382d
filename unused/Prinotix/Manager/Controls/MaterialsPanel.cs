/*
 * Connects a panel of material options to the shared IniSetting object. The constructor loads the
 * stored merge option and two flags into the controls, then subscribes handlers so every later
 * user change is written straight back. The merge option is stored as the position of the checked
 * radio button within mat_default_settings_group, cast to MaterialMerge.
 */
using System.Windows.Forms;
using Prinotix.Forms;
using Prinotix.Manager.Settings;
using RadioButton = Prinotix.Forms.RadioButton;

namespace Prinotix.Manager.Controls
{
    public sealed partial class MaterialsPanel : UserControl, ICategoryType
    {
        bool ICategoryType.Visible
        {
            get { return Visible; }
            set { Visible = value; }
        }
        public IniSetting IniSetting { get; private set; }

        /// <summary>
        /// Create a New Material panel
        /// </summary>
        /// <param name="iniSetting">The instance of Ini file settings</param>
        public MaterialsPanel(IniSetting iniSetting)
        {
            IniSetting = iniSetting;
            InitializeComponent();

            if (CustomControls.IsInDesignMode())
                return;
            // The enum value is used as a child index. With the designer's add order, 0 is
            // chkUseExistingMat and 3 is chkRenameNewMat.
            int index = (int)IniSetting.MergeOptionsMaterial;

            // IniSetting fix if value is out of range
            if (mat_default_settings_group.Controls.Count <= index)
            {
                // Clamps to the last option and persists it. For example, a stored 6 with four
                // buttons becomes 3.
                index = mat_default_settings_group.Controls.Count - 1;
                IniSetting.MergeOptionsMaterial = (MaterialMerge)index;
            }

            // Set Material Settings
            RadioButton option = mat_default_settings_group.Controls[index] as RadioButton;

            if (option == null)
            {
                throw new System.NullReferenceException("材质合并的错误选项");
            }
            // Handlers are not attached yet, so loading these values does not write them back to
            // IniSetting.
            option.Checked = true;
            chkSaveBitmaps.Checked = IniSetting.SaveWithMaterials;
            chkApplyModifiers.Checked = IniSetting.UseModifiers;

            foreach (RadioButton o in mat_default_settings_group.Controls)
            {
                o.CheckedChanged += MergeOptions_CheckedChanged;
            }

            chkSaveBitmaps.CheckedChanged += chkSaveBitmaps_CheckedChanged;
            chkApplyModifiers.CheckedChanged += chkApplyModifiers_CheckedChanged;
        }

        void MergeOptions_CheckedChanged(object sender, System.EventArgs e)
        {
            var option = (System.Windows.Forms.RadioButton)sender;
            // Switching options raises this event for the button being unchecked as well. Only the
            // newly checked button updates the setting.
            if (!option.Checked)
                return;
            int value = mat_default_settings_group.Controls.IndexOf(option);
            IniSetting.MergeOptionsMaterial = (MaterialMerge)value;
        }

        void chkSaveBitmaps_CheckedChanged(object sender, System.EventArgs e)
        {
            IniSetting.SaveWithMaterials = chkSaveBitmaps.Checked;
        }

        void chkApplyModifiers_CheckedChanged(object sender, System.EventArgs e)
        {
            IniSetting.UseModifiers = chkApplyModifiers.Checked;
        }

        public Prinotix.Forms.ShellControls.TreeViewType Type { get { return Prinotix.Forms.ShellControls.TreeViewType.Material; } }
    }
}
