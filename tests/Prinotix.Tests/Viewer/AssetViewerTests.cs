using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Prinotix.Manager;
using Xunit;

namespace Prinotix.Tests.Viewer
{
    public class AssetViewerTests
    {
        /// <summary>The viewer program's panel shows a picture it is given and clears when the file is gone.</summary>
        [Fact]
        public void ShowsAPictureAndClearsForAMissingFile()
        {
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png");
            using (var picture = new Bitmap(64, 48))
                picture.Save(file, ImageFormat.Png);
            try
            {
                using var panel = new AssetViewPanel();
                panel.Update(file, null);
                Assert.Equal(AssetViewer.MediaType.Static, panel.CurrentMediaType);
                Assert.Equal(file, panel.FileName);

                panel.Update(file + ".gone", null);
                Assert.Equal(AssetViewer.MediaType.Unknown, panel.CurrentMediaType);
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
