using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Prinotix.Manager.Assets.AssignPreviews;
using Prinotix.MaxOps;
using Xunit;

namespace Prinotix.Tests.Dialogs
{
    public class AutoAssignPreviewTests
    {
        [Fact]
        public void PreviewImagesArePairedWithTheModelsOfAFolder()
        {
            var root = TestFiles.NewFolder("auto-assign");
            var chairs = Directory.CreateDirectory(Path.Combine(root, "chairs")).FullName;
            var tables = Directory.CreateDirectory(Path.Combine(root, "tables")).FullName;
            var armchair = Path.Combine(chairs, "armchair.max");
            var oakTable = Path.Combine(tables, "oak_table.max");
            File.WriteAllText(armchair, "model");
            File.WriteAllText(oakTable, "model");
            var armchairPreview = TestFiles.Png(chairs, "armchair.jpg", Color.Red);
            var oakTablePreview = TestFiles.Png(tables, "oak_table_preview.png", Color.Blue);
            TestFiles.Png(tables, "unrelated_photo.jpg", Color.Green);

            // The host's part: the gallery write that the main window does for the dialog.
            var written = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
            EventHandler<AddToDatabaseEventArgs> host = (sender, e) =>
            {
                foreach (var pair in e.BatchData)
                {
                    written[pair.Key] = pair.Value;
                    e.WrittenFiles[pair.Key] = pair.Value.Count;
                }
            };
            MaxScript.AddToGalleryDatabase += host;
            try
            {
                using (var form = new AutoAssignPreviewForm(Product.Plugin.ProjectManager_4, () => Array.Empty<long>(), true))
                {
                    form.AddDirectories(new[] { root }, true);
                    form.AddAssetExtensions(new[] { ".max" });
                    form.Show();
                    ConvertImagesTests.Find<System.Windows.Forms.Button>(form, b => b.Name == "buttonStart").PerformClick();
                }
            }
            finally
            {
                MaxScript.AddToGalleryDatabase -= host;
            }

            Assert.Equal(new[] { armchairPreview }, written[armchair]);
            Assert.Equal(new[] { oakTablePreview }, written[oakTable]);
            Assert.Equal(2, written.Count);
        }
    }
}
