using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Keys = System.Windows.Forms.Keys;
using System.Xml.Serialization;
using Prinotix.Configuration;
using Prinotix.Manager.Commands;
using Xunit;

namespace Prinotix.Tests.Configuration
{
    /// <summary>The external "open with" programs for each asset category.</summary>
    public class ProgramsListTests
    {
        /// <summary>
        /// Reaches ProgramsList's non-public instance methods by name; the method's name and
        /// argument types must match exactly.
        /// </summary>
        private static T Call<T>(ProgramsList list, string method, params object[] args) =>
            (T)typeof(ProgramsList).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(list, args);

        [Fact]
        public void DefaultsListAndAProgramSavedAndReadBack()
        {
            // V-Ray's tools folder for the 3ds Max release that the host reports (2024 under tests).
            var vray = TestFiles.NewFolder("vray");
            Directory.CreateDirectory(Path.Combine(vray, "tools"));
            var viewer = Path.Combine(vray, "tools", "VRmesh_Viewer.exe");
            File.WriteAllText(viewer, string.Empty);
            // The variable points at a bin folder; the viewer is expected in the tools folder
            // beside it.
            Environment.SetEnvironmentVariable("VRAY_FOR_3DSMAX2024_MAIN", Path.Combine(vray, "bin"));
            // ProgramsList is made through its non-public constructor.
            var list = (ProgramsList)Activator.CreateInstance(typeof(ProgramsList), true);

            Assert.Equal(new[] { viewer }, Call<Programm[]>(list, "GetProgramsByType", AssetCategory.File).Select(p => p.Path));
            var forMaps = Call<Programm[]>(list, "GetProgramsByType", AssetCategory.Map);
            Assert.Equal(new[] { ProgramsList.View_Image, ProgramsList.View_Image_3ds_Max }, forMaps.Select(p => p.DisplayText));
            Assert.Same(forMaps[0], Call<Programm>(list, "GetDefault", AssetCategory.Map));
            // The final true makes the choice stick as the category's default.
            Call<object>(list, "SetDefault", forMaps[1], AssetCategory.Map, true);
            Assert.Same(forMaps[1], Call<Programm>(list, "GetDefault", AssetCategory.Map));
            Assert.Equal(new[] { AssetCategory.Map }, forMaps[1].Element.DefaultForCategory);

            var program = new Programm { Path = viewer, DisplayText = "Viewer", Category = new[] { AssetCategory.File } };
            // Setting the shortcut is what names and registers it.
            program.Shortcut = new Shortcut { Key = Keys.Control | Keys.F7 };
            // A shortcut without a name takes the command's name, and it is registered.
            Assert.Equal(program.CommandName.ToString(), program.Shortcut.Name);
            Assert.Contains(CommandManager.Shortcuts, s => s.Key == (Keys.Control | Keys.F7));
            var serializer = new XmlSerializer(typeof(Programm[]));
            var xml = new StringWriter();
            serializer.Serialize(xml, new[] { program });
            var read = ((Programm[])serializer.Deserialize(new StringReader(xml.ToString()))).Single();

            // Equality must survive an XML round trip.
            Assert.True(read.Equals(program));
            Assert.Equal(new[] { AssetCategory.File }, read.Category);
            Assert.Equal(program.Shortcut, read.Shortcut);
        }
    }
}
