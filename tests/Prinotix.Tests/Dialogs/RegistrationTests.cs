using System.IO;
using System.Linq;
using System.Windows.Forms;
using Prinotix.Manager.Forms;
using Xunit;

namespace Prinotix.Tests.Dialogs
{
    public class RegistrationTests
    {
        [Fact]
        public void FormShowsTheDemoAndWritesTheIdentificationFile()
        {
            const int projectManager = (int)Product.Plugin.ProjectManager_4;
            using (var form = new RegistrationForm(projectManager, 2026))
            {
                form.Show();
                Assert.False(Prinotix.Manager.License.IsFullVersion(Product.Plugin.ProjectManager_4, false, 2026));
                Assert.Equal(string.Empty, ConvertImagesTests.Find<System.Windows.Forms.Label>(form, l => l.Name == "labelLicenseIsActive").Text);
                Assert.Equal(string.Empty, ConvertImagesTests.Find<TextBox>(form, t => t.Name == "licenseTextBoxKey").Text);
            }

            // The silent pass (host scripts) writes the identification file into the target folder.
            var dir = TestFiles.NewFolder("registration");
            using (var silent = new RegistrationForm(projectManager, 2026, new[] { "targetPath:" + dir }))
            {
                silent.Show();
                Application.DoEvents();
            }
            var id = Directory.GetFiles(dir, "*.id").Single();
            Assert.StartsWith("GgI202503=", File.ReadAllText(id));
            Assert.Contains("Identification File is Generated", File.ReadAllText(Path.Combine(dir, "ProjectManager_4.log")));
        }
    }
}
