using System;
using System.Windows.Forms;

namespace Prinotix.AssetAI.Tray
{
    /// <summary>
    /// Start of the tray program: runs the tray context until its Exit menu ends the message loop.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new TrayApplicationContext());
        }
    }
}
