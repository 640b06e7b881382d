/*
 * Checks that opening the manual link hands its address to the desktop's opener. A shell script
 * named xdg-open is written into a fresh folder, and that folder is put first on PATH while
 * Helpers.OpenUrl runs. PATH is then restored, and the file the script writes is compared with the
 * link.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Prinotix.Manager.Settings;
using Xunit;

namespace Prinotix.Tests.Host
{
    public class HelpLinksTests
    {
        /// <summary>A Help link (the main window's Help, Help: the manual) goes to the desktop's opener (xdg-open) with its address.</summary>
        [Fact]
        public void HelpLinkGoesToTheDesktopsOpener()
        {
            var bin = TestFiles.NewFolder("opener");
            var opened = Path.Combine(bin, "opened.txt");
            // The script writes its arguments to a .part file and then renames it, so the file the
            // loop waits for appears only once it holds the whole address.
            File.WriteAllText(Path.Combine(bin, "xdg-open"), "#!/bin/sh\necho \"$@\" > \"" + opened + ".part\" && mv \"" + opened + ".part\" \"" + opened + "\"\n");
            Process.Start("chmod", "+x \"" + Path.Combine(bin, "xdg-open") + "\"").WaitForExit();
            var path = Environment.GetEnvironmentVariable("PATH");
            Environment.SetEnvironmentVariable("PATH", bin + ":" + path);
            try
            {
                Assert.True(Helpers.OpenUrl(WebInfo.GetManualLink((int)Product.Plugin.ProjectManager_3)));
            }
            finally
            {
                // PATH is restored even when the assertion fails, so no later test finds the fake
                // opener.
                Environment.SetEnvironmentVariable("PATH", path);
            }
            // The opener runs as its own process, so the file is polled every 50 ms for up to 10
            // s.
            for (var waited = Stopwatch.StartNew(); waited.Elapsed < TimeSpan.FromSeconds(10) && !File.Exists(opened); Thread.Sleep(50))
            {
            }

            Assert.Equal(WebInfo.GetManualLink((int)Product.Plugin.ProjectManager_3), File.ReadAllText(opened).Trim());
        }
    }
}
