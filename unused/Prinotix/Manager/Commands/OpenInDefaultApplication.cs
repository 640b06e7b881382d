/*
 * Opens selected files with behaviour that depends on the file extension. Script files are opened
 * in the editor, render presets are loaded, .max scenes are opened in the current session or in a
 * new instance, and everything else goes to the associated application. Execute() warns when more
 * than 15 files are selected and then calls Execute(false). OpenFile handles launching and falls
 * back to the Windows "Open With" dialog. UpdateState sets the menu caption from the extension of
 * a single selected item.
 */
using System;
using System.IO;
using System.Linq;
using System.ComponentModel;
using System.Windows.Forms;
using System.Diagnostics;
using System.Windows.Forms.VisualStyles;

using Prinotix.IO;
using Prinotix.Forms;
using Prinotix.Properties;
using Prinotix.MaxOps;
using Plugin = Prinotix.Product.Plugin;
using Prinotix.Settings;

namespace Prinotix.Manager.Commands {
	internal class OpenInDefaultApplication : ShellListItemCommand {
		public OpenInDefaultApplication(Plugin plugin, ShellControls.ShellListView listView) : base(plugin, listView) {
			Name = CommandNames.OpenFile;
		}
		public override void Execute() {
			UpdateState();
			if (!Enabled)
				return;

			DialogResult result = DialogResult.Yes;
			// The warning's default button is No, so pressing Enter cancels opening a large batch.
			if (ListView.SelectedIndices.Count > 15) {
				result = MessageBox.Show(MainForm, "您选择了大量文件!\n打开过程可能会减慢或系统卡主.\n你想继续吗?", "大量文件.", MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2);
			}

			if (result == DialogResult.Yes)
				Execute(false);
		}
		internal void Execute(bool byDoubleClick) {
			foreach (int index in ListView.SelectedIndices) {
				string fileName = ListView.Items[index].Name;
				// Items whose Name is null or not an absolute path are skipped, as are paths
				// FileEx reports as missing.
				if (fileName == null || !Path.IsPathRooted(fileName))
					continue;

				if (FileEx.Exists(fileName)) {
					string ext = AssetPath.GetExtension(fileName).ToLower();
					switch (ext) {
						case ".mcr":
						case ".ms":
							MaxScript.OnExecuteMaxScript("try(edit \"" + MaxScript.GetSafePath(fileName) + "\";true)catch(false)");
							break;
						case ".rps":
							MaxScript.OnExecuteMaxScript("try(if (checkForSave()) do renderpresets.LoadAll 0 \"" + MaxScript.GetSafePath(fileName) + "\";true)catch(false)");
							break;
						case ".max":
							// On a double-click, a .max file is merged into the current scene
							// without any dialog or setting lookup.
							if (byDoubleClick) {
								MaxScript.OnMergeModels(ListView, new System.Collections.Generic.List<string>(new string[] { ListView.GetSelectedItem().Name }), false);
								break;
							}

							DialogResult compound = DialogResult.Cancel;
							string settingsFile = MainForm.CommonProperties.Paths.IniFile;
							// MergeOptions/OpenFileInCurrent in the INI file stores the choice: 0
							// asks each time, 1 opens in the current instance, 2 opens a new
							// instance. Any other value leaves compound at Cancel, so nothing is
							// opened.
							int setting = IniSettings.GetIniSettingType<int>(settingsFile, "MergeOptions", "OpenFileInCurrent", 0);
							switch (setting) {
								case 0:
									MessageBoxEx msgBxEx = new MessageBoxEx(MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question) {
										Caption = "打开3ds Max场景",
										CheckBoxText = "设为默认",
										Message = string.Format("打开3ds Max场景 '{0}'\n在当前的应用实例中吗?", AssetPath.GetFileName(fileName)),
										FitButtons = true,
										Yes = "在当前打开",
										No = "打开新的"
									};
									compound = msgBxEx.ShowDialog(MainForm);
									// When the checkbox is ticked, the answer is saved as 1 for
									// Yes or 2 for No, so later opens skip the dialog. A cancelled
									// dialog never saves.
									if (compound != DialogResult.Cancel && msgBxEx.Checked) {
										IniSettings.SetIniSetting<int>(settingsFile, "MergeOptions", "OpenFileInCurrent",
																	   (compound == DialogResult.Yes) ? 1 : 2);
									}
									break;
								case 1: compound = DialogResult.Yes; break;
								case 2: compound = DialogResult.No; break;
							}
							switch (compound) {
								case DialogResult.Yes:
									// Session directories are loaded before checkForSave gives the
									// user a chance to save the current scene, and the file is
									// then loaded with its own units.
									MaxScript.OnExecuteMaxScript(string.Format("try(PrinotixPathHelper.LoadSessionDirs \"{0}\";if (checkForSave()) do loadMaxFile \"{0}\" useFileUnits:true)catch()", MaxScript.GetSafePath(fileName)));
									break;
								case DialogResult.No:
									OpenFile(fileName, MainForm);
									break;
							}
							break;
						default:
							OpenFile(fileName, MainForm);
							break;
					}

					// Processing stops after the first existing .max file, so selecting several
					// scenes opens only one of them.
					if (ext == ".max") {
						return;
					}
				}
			}
		}
		internal static void OpenFile(string filePath, Form parent) {
			try {
				string app = ApplicationInfo.GetAssociated(filePath);
				// Executables in this list are launched directly with the file path as a quoted
				// argument instead of going through shell association.
				System.Collections.Generic.List<string> imageViewers = new System.Collections.Generic.List<string>(new string[] { "xnview.exe" });
				Process program;
				if (FileEx.Exists(app) && imageViewers.Any(name => name.Equals(Path.GetFileName(app), StringComparison.OrdinalIgnoreCase))) {
					string command = string.Format("\"{0}\" \"{1}\"", app, filePath);
					program = Process.Start(new ProcessStartInfo {
						FileName = command,
						UseShellExecute = false
					});
				}
				else {
					program = Process.Start(filePath);
				}
				// Waits 250 ms so that a launch which quits immediately can be detected. A null
				// Process means no new process was started.
				System.Threading.Thread.Sleep(250); //allow program to start or fail
				if (program == null || program.HasExited) {
					// A missing or exited process is treated as "no association" only when the OS
					// major version is above 6 or no associated application was found. Otherwise
					// the failure is ignored.
					if (Environment.OSVersion.Version.Major > 6 || string.IsNullOrWhiteSpace(app)) {
						throw new Win32Exception(-2147467259); //no associated application with the file
					}
				}
			}
			catch (Win32Exception win32Exception) {
				// Only the sentinel error code leads to the shell's Open With dialog. If starting
				// rundll32 also fails, the user is asked to set an associated application for the
				// extension. Other Win32 errors are swallowed.
				if (win32Exception.ErrorCode == -2147467259) {
					try {
						Process.Start("rundll32.exe", string.Format("shell32.dll,OpenAs_RunDLL {0}", filePath));
					}
					catch {
						MessageBox.Show(parent, 
							"请设置相关的应用程序" + AssetPath.GetExtension(filePath), 
							"错误:设置关联应用程序"
						);
					}
				}
			}
			catch (Exception ex) {
				MessageBox.Show(parent, ex.Message, "打开相关的应用程序");
			}				
		}
		public override void UpdateState() {
			Visible = (ListView.TreeView != null && ListView.TreeView.Type != Prinotix.Forms.ShellControls.TreeViewType.Materials && ListView.SelectedIndices.Count > 0);
			if (!Visible)
				return;
			
			Enabled = true;
			
			// With several items selected, the generic caption is used and the extension is not
			// checked.
			if (ListView.SelectedIndices.Count > 1) {
				Caption = "打开相关的应用程序";
			}
			else if (Path.IsPathRooted(ListView.GetSelectedItem().Name)) {
				string path = Path.GetFullPath(ListView.GetSelectedItem().Name);
				if (Path.HasExtension(path)) {
					switch (Path.GetExtension(path).ToLower()) {
						case ".mcr":
						case ".ms":
							Caption = "编辑Max脚本文件";
							break;
						case ".rps":
							Caption = "加载渲染预置";
							break;
						default:
							Caption = "打开相关的应用程序";
							break;
					}
				}
				else
					Caption = "使用关联应用程序打开";
			}
			else {
				// A selected item without an absolute path keeps the generic caption but disables
				// the command.
				Caption = "打开相关的应用程序";
				Enabled = false;
			}
		}
	}
}
