/*
 * Covers small form parts: the object place dialog's options make a round trip through an INI
 * file, an unreadable place mode falls back and cannot be chosen again, the pivot panel reports
 * its clicked button, and the SVG renderer's size, recolouring and inversion. Controls are found
 * by name through the recursive Controls.Find.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Prinotix.Drawing;
using Prinotix.Manager.Forms;
using Xunit;

namespace Prinotix.Tests.Forms
{
    public class FormsKitTests
    {
        /// <summary>
        /// Searches nested controls too; indexing [0] throws when no control has that name, so a
        /// renamed control fails the test at the lookup.
        /// </summary>
        private static T Find<T>(Control root, string name) where T : Control => (T)root.Controls.Find(name, true)[0];

        [Fact]
        public void PlaceOptionsAreWrittenToTheIniSectionAndReadBack()
        {
            // A fresh folder, so the INI does not exist before the dialog writes it.
            var ini = Path.Combine(TestFiles.NewFolder("place"), "options.ini");
            // The file is read only after this block, so every change must have reached the INI by
            // the time the dialog is disposed.
            using (var dialog = new ObjectPlaceDialogForm(ini))
            {
                dialog.InitializeHidden();
                Find<ComboBox>(dialog, "comboBoxClone").SelectedIndex = (int)PlaceObjectsPanel.CloneType.Copy;
                Find<ComboBox>(dialog, "comboBoxPaintOn").SelectedIndex = (int)PlaceObjectsPanel.PlaceOnOption.AllSceneObjects;
                Find<CheckBox>(dialog, "checkBoxAutoSpacing").Checked = false;
                // A fractional value shows that the decimal part survives the write and the read
                // back.
                Find<NumericUpDown>(dialog, "numericUpDownSpacing").Value = 42.5m;
            }

            var text = File.ReadAllText(ini);
            Assert.Contains("[NodePlaceOptions]", text);
            // Enum names, not their numbers, are stored under the section.
            Assert.Contains("CloneType=Copy", text);
            Assert.Contains("Spacing=42.5", text);

            // A second dialog on the same file must show the same four values.
            using (var dialog = new ObjectPlaceDialogForm(ini))
            {
                dialog.InitializeHidden();
                Assert.Equal((int)PlaceObjectsPanel.CloneType.Copy, Find<ComboBox>(dialog, "comboBoxClone").SelectedIndex);
                Assert.Equal((int)PlaceObjectsPanel.PlaceOnOption.AllSceneObjects, Find<ComboBox>(dialog, "comboBoxPaintOn").SelectedIndex);
                Assert.False(Find<CheckBox>(dialog, "checkBoxAutoSpacing").Checked);
                Assert.Equal(42.5m, Find<NumericUpDown>(dialog, "numericUpDownSpacing").Value);
            }
        }

        [Fact]
        public void UnreadablePlaceModeIsResetAndTheDisabledDefaultCannotBeChosen()
        {
            var ini = Path.Combine(TestFiles.NewFolder("place"), "options.ini");
            // Sideways is not a name of the mode enum, so reading the entry fails to parse.
            File.WriteAllText(ini, "[NodePlaceOptions]\r\nNodePlaceMode=Sideways\r\n");
            using (var panel = new PlaceObjectsPanel())
            {
                panel.Init(ini, false, false);
                var mode = Find<ComboBox>(panel, "comboBoxPlaceMode");
                // The unparsable entry falls back to the enum's first value, which is written back
                // and shown although the user could not pick it.
                Assert.Contains("NodePlaceMode=Default", File.ReadAllText(ini));
                Assert.Equal((int)PlaceObjectsPanel.NodePlaceMode.Default, mode.SelectedIndex);

                // Choosing MaxPaintSettings and then Default: the panel refuses Default, stays on
                // MaxPaintSettings and stores that.
                mode.SelectedIndex = (int)PlaceObjectsPanel.NodePlaceMode.MaxPaintSettings;
                mode.SelectedIndex = (int)PlaceObjectsPanel.NodePlaceMode.Default;
                Assert.Equal((int)PlaceObjectsPanel.NodePlaceMode.MaxPaintSettings, mode.SelectedIndex);
                Assert.Contains("NodePlaceMode=MaxPaintSettings", File.ReadAllText(ini));
            }
        }

        [Fact]
        public void PivotPanelReportsTheClickedPivot()
        {
            // The title drops the Pivot prefix and hyphenates the words: PivotCenter gives Center,
            // PivotFrontTopLeft gives Front-Top-Left.
            using (var panel = new PivotPointPanel("PivotCenter"))
            {
                Assert.Equal("Center", panel.ActivePivotTitle);
                string reported = null;
                // The handler reads ActivePivot from the sender after the click.
                panel.ActivePivotClick += (s, e) => reported = ((PivotPointPanel)s).ActivePivot;

                var button = panel.Controls.Find("PivotFrontTopLeft", true)[0];
                // OnMouseClick is protected, so it is invoked by reflection to raise the button's
                // MouseClick as a left click at (4, 4).
                typeof(Control).GetMethod("OnMouseClick", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(button, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 4, 4, 0) });

                Assert.Equal("PivotFrontTopLeft", reported);
                Assert.Equal("Front-Top-Left", panel.ActivePivotTitle);
            }
        }

        [Fact]
        public void SvgIsRenderedAtTheSizeAskedAndRecoloured()
        {
            // A 10 by 10 viewBox whose left half is a black rectangle: at any rendered size,
            // pixels left of the midline are black and those to the right are transparent.
            var svg = Encoding.UTF8.GetBytes("<svg xmlns='http://www.w3.org/2000/svg' width='10' height='10' viewBox='0 0 10 10'>"
                + "<rect x='0' y='0' width='5' height='10' fill='#000000'/></svg>");

            using (var plain = (Bitmap)SvgRender.GetImage(svg, 20, 20, false))
            using (var mixed = (Bitmap)SvgRender.GetImage(svg, 40, 20, false, false, Color.FromArgb(255, 0, 0), 1f))
            using (var inverted = (Bitmap)SvgRender.GetImage(svg, 20, 20, false, true, Color.Empty))
            {
                // At 20 by 20 the midline is x = 10: (4, 10) lies in the rectangle and (15, 10)
                // outside it, with alpha 0.
                Assert.Equal(new Size(20, 20), plain.Size);
                Assert.Equal(Color.FromArgb(255, 0, 0, 0), plain.GetPixel(4, 10));
                Assert.Equal(0, plain.GetPixel(15, 10).A);

                // Rendered at 20 and scaled to 40; the fill is mixed fully into red.
                Assert.Equal(new Size(40, 40), mixed.Size);
                // (8, 20) lies in the left half of the 40-pixel width.
                Assert.Equal(Color.FromArgb(255, 255, 0, 0), mixed.GetPixel(8, 20));

                // With inversion on, the black fill comes out white.
                Assert.Equal(Color.FromArgb(255, 255, 255, 255), inverted.GetPixel(4, 10));
            }
        }
    }
}
