/*
 * Starts the AssetAI tray executable and then asks the running instance to open its window,
 * sending the same open-window argument that StartClassification appends.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Prinotix.Manager.ShellControls;
using Prinotix.Manager.Localization.Properties;
using Plugin = Prinotix.Product.Plugin;
using Prinotix.Shared;

namespace Prinotix.Manager.Commands
{
    using AssetAI = Prinotix.Shared.AssetAI;
    using Prinotix.Manager.Localization.Properties;
    /// <summary>
    /// Launches the AssetAI tray application and asks it to open its window.
    /// </summary>
    public class RunAiClassifier : AbstractCommand
    {
        public RunAiClassifier(MainFormBase form) : base(form.Plugin)
        {
            // Evaluated once at construction: shown and enabled only for the Max2025 plugin with
            // AssetAI installed.
            Enabled = Visible = form.Plugin == Plugin.Max2025 && AssetAIQuery.IsInstalled();
        }

        private static readonly string trayExe = Path.Combine(AssetAI.Constants.RootPath, "bin", "Prinotix.AssetAI.Tray.exe");

        public override void Execute()
        {
            // A missing executable makes Execute do nothing, with no message.
            if (!File.Exists(trayExe))
                return;

            try
            {
                // The Process object is disposed right away, which releases the handle without
                // stopping the tray.
                using var proc = Process.Start(new ProcessStartInfo(trayExe)
                {
                    UseShellExecute = true
                });

                string args = string.Format("--{0}\n{1}", AssetAI.Arguments.ForceOpen, AssetAI.Actions.OpenWindow);
                AssetAI.SendArgumentsToRunningInstance(new[] { args });
            }
            catch (Exception ex)
            {
                // A failure either to start the process or to send the arguments ends in this
                // error box with the exception message.
                MessageBox.Show(
                    string.Format(Resources.EditCommand_FailedToStartProcessFormat, ex.Message),
                    Resources.Common_Error,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
        }
    }
}
