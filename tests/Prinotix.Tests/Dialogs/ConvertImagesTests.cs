using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Prinotix.Manager.Forms;
using Xunit;

namespace Prinotix.Tests.Dialogs
{
    using Settings = Prinotix.Manager.Forms.Convert_Images.Properties.Settings;

    public class ConvertImagesTests
    {
        internal static void Click(Control parent, string text)
        {
            var button = Find<System.Windows.Forms.Button>(parent, b => b.Text == text);
            Assert.NotNull(button);
            button.PerformClick();
        }

        internal static T Find<T>(Control parent, Func<T, bool> match) where T : Control
        {
            foreach (Control child in parent.Controls)
            {
                if (child is T found && match(found)) return found;
                var inner = Find(child, match);
                if (inner != null) return inner;
            }
            return null;
        }

        [Fact]
        public void DialogConvertsAndResizesTheGivenImages()
        {
            var dir = TestFiles.NewFolder("convert");
            var files = new[] { TestFiles.Png(dir, "red.png", Color.Red, 64, 32), TestFiles.Png(dir, "blue.png", Color.Blue, 40, 40) };
            File.WriteAllText(Path.Combine(dir, "blue.bmp"), "taken");
            var settings = Settings.Default;
            settings.AllowConvert = true;
            settings.OutFormat = "BMP";
            settings.AllowResize = true;
            settings.ModePrevSettings = "Width";
            settings.ModeWidth = 16;
            settings.AllowPrefix = settings.AllowSuffix = settings.DeleteOriginal = false;
            settings.OutputPathSelected = string.Empty;
            settings.Collision = "AutoRename";

            using (var form = new ConvertImagesForm(files, false))
            {
                form.Show();
                Click(form, Prinotix.Manager.Localization.Properties.Resources.ConvertImages_Start);
                var watch = Stopwatch.StartNew();
                while (form.Items.Count() < 2 && watch.Elapsed < TimeSpan.FromSeconds(30)) Application.DoEvents();

                var outputs = form.Items.Select(mapping => mapping.NewPath).OrderBy(path => path).ToArray();
                // blue.bmp is taken, so the new one is numbered.
                Assert.Equal(new[] { Path.Combine(dir, "blue01.bmp"), Path.Combine(dir, "red.bmp") }, outputs);
                using (var red = new Bitmap(Path.Combine(dir, "red.bmp")))
                    Assert.Equal(new Size(16, 8), red.Size);
                Assert.Equal("taken", File.ReadAllText(Path.Combine(dir, "blue.bmp")));
            }
        }

        [Fact]
        public void TxToolThatFails_KeepsTheOriginal()
        {
            var dir = TestFiles.NewFolder("convert-tx");
            var png = TestFiles.Png(dir, "wood.png", Color.Brown, 8, 8);
            // A maketx that writes part of its output and then fails.
            var tool = Path.Combine(dir, "maketx");
            File.WriteAllText(tool, "#!/bin/sh\necho partial > \"$3\"\nexit 1\n");
            Process.Start("chmod", "+x \"" + tool + "\"").WaitForExit();
            var settings = Settings.Default;
            settings.AllowConvert = settings.DeleteOriginal = true;
            settings.OutFormat = "TX";
            settings.MakeTX = tool;
            settings.AllowResize = settings.AllowPrefix = settings.AllowSuffix = settings.DeleteOriginalToRecycle = false;
            settings.OutputPathSelected = string.Empty;

            using (var form = new ConvertImagesForm(new[] { png }, false) { _confirmedDelete = true })
            {
                form.Show();
                Click(form, Prinotix.Manager.Localization.Properties.Resources.ConvertImages_Start);
                var watch = Stopwatch.StartNew();
                while (!(form.Run?.IsCompleted ?? false) && watch.Elapsed < TimeSpan.FromSeconds(30)) Application.DoEvents();
            }
            settings.DeleteOriginal = false;

            Assert.True(File.Exists(png));
            Assert.False(File.Exists(Path.ChangeExtension(png, ".tx")));
        }

        [Fact]
        public void PictureWithoutResolutionIsConverted()
        {
            // System.Drawing writes a JPEG without density, as many cameras and scanners do.
            var jpeg = Path.Combine(TestFiles.NewFolder("convert"), "scan.jpg");
            using (var bitmap = new Bitmap(24, 16))
                bitmap.Save(jpeg, System.Drawing.Imaging.ImageFormat.Jpeg);
            var settings = Settings.Default;
            settings.AllowConvert = true;
            settings.OutFormat = "PNG";
            settings.AllowResize = settings.AllowPrefix = settings.AllowSuffix = settings.DeleteOriginal = false;
            settings.OutputPathSelected = string.Empty;

            using (var form = new ConvertImagesForm(new[] { jpeg }, false))
            {
                form.Show();
                Click(form, Prinotix.Manager.Localization.Properties.Resources.ConvertImages_Start);
                var watch = Stopwatch.StartNew();
                while (!(form.Run?.IsCompleted ?? false) && watch.Elapsed < TimeSpan.FromSeconds(30)) Application.DoEvents();

                using (var png = new Bitmap(Path.ChangeExtension(jpeg, ".png")))
                    Assert.Equal(new Size(24, 16), png.Size);
            }
        }
    }
}
