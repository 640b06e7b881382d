/*
 * Exercises parts of the plug-in outside any window. These include the asset stream of a scene
 * file read and rewritten through OpenMcdf, the MaxScript command and notification events, the
 * photometric converter, the FBX version check, thumbnails and bitmap info, and PluginManager's
 * loading of the renderer and material files. Each test builds its input files in a new folder
 * from TestFiles.NewFolder. PluginManager keeps what it loads in static fields for the process.
 * ForgetLoadedRenderers clears them, and PreferencesTests calls it too, so one test's load does
 * not carry into another.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using OpenMcdf;
using Prinotix.AssetData;
using Prinotix.Drawing;
using Prinotix.MaxBindings;
using Prinotix.MaxBindings.Plugin;
using Prinotix.MaxOps;
using Xunit;

namespace Prinotix.Tests.Host
{
    public class HostTests
    {
        [Fact]
        public void MaxStreamData_ReadsTheAssetTableAndWritesARelinkBack()
        {
            // A compound file with a single FileAssetMetaData3 stream holds one asset record built
            // by hand below.
            var file = Path.Combine(TestFiles.NewFolder("maxstream"), "scene.max");
            var guid = Guid.NewGuid();
            using (var root = RootStorage.Create(file))
            using (var stream = root.CreateStream("FileAssetMetaData3"))
            {
                var record = new MemoryStream();
                // Each record starts with the 16 bytes of its GUID.
                record.Write(guid.ToByteArray(), 0, 16);
                // Three strings follow: the type, then the same path twice, so the assertion on
                // FileName holds whichever of the two it is read from.
                foreach (var text in new[] { "Bitmap", @"C:\maps\wood.png", @"C:\maps\wood.png" })
                {
                    // Each string's length is written as a 4-byte count of characters without the
                    // terminator. For "Bitmap" the count is 6, while 14 bytes follow: seven UTF-16
                    // characters including the trailing null.
                    record.Write(BitConverter.GetBytes(text.Length), 0, 4);
                    var bytes = Encoding.Unicode.GetBytes(text + "\0");
                    record.Write(bytes, 0, bytes.Length);
                }
                stream.Write(record.ToArray(), 0, (int)record.Length);
            }

            // Single requires that exactly one record is read back from the stream.
            var asset = MaxStreamData.GetAssetMetadata(file).Single();
            Assert.Equal(guid, asset.Guid);
            Assert.Equal(@"C:\maps\wood.png", asset.FileName);

            var relinked = asset.Clone();
            relinked.UpdateFileName("/textures/wood.png");
            // The changed record is written into the same file, and the re-read below checks the
            // new path and that the record's type is kept.
            MaxStreamData.UpdateAssetsInFile(file, new[] { relinked });

            var reread = MaxStreamData.GetAssetMetadata(file).Single();
            Assert.Equal("/textures/wood.png", reread.FileName);
            Assert.IsType<AssetMetaData3>(reread);
        }

        [Fact]
        public void MaxScriptEvents_ReachTheirSubscribers()
        {
            MaxScriptCommands received = default;
            EventHandler<EventArgs> handler = (sender, e) =>
            {
                // The cast assumes the command was raised with bool args, as
                // OnMaxScriptCommand<bool> below does.
                var command = (MaxScriptCommandEventArgs<bool>)e;
                received = command.Command;
                command.Result = true;
            };
            MaxScript.MaxScriptCommand += handler;
            try
            {
                // OnMaxScriptCommand returns the Result that the handler set, so true here shows
                // that the event reached the handler.
                Assert.True(MaxScript.OnMaxScriptCommand<bool>(null, MaxScriptCommands.SaveMaterialLibrary));
                Assert.Equal(MaxScriptCommands.SaveMaterialLibrary, received);
            }
            finally
            {
                MaxScript.MaxScriptCommand -= handler;
            }

            // A host notification reaches MaxNotifications' event once its code is started.
            var selectionChanged = 0;
            // The handler stays attached to the singleton after the test ends.
            MaxNotifications.Instance.SelectionChanged += (sender, e) => selectionChanged++;
            MaxNotifications.Instance.StartCallBack(NotificationCode.SelectionChanged);
            // Delivered while the callback is started, so the count goes to 1.
            ManagedServices.MaxNotificationListener.Notify((int)NotificationCodes.NOTIFY_SELECTIONSET_CHANGED);
            MaxNotifications.Instance.StopCallBack(NotificationCode.SelectionChanged);
            // Delivered after StopCallBack, so the count must stay at 1, which the assertion
            // checks.
            ManagedServices.MaxNotificationListener.Notify((int)NotificationCodes.NOTIFY_SELECTIONSET_CHANGED);
            Assert.Equal(1, selectionChanged);
        }

        [Fact]
        public void PhotometricConverter_TurnsIesIntoLdtAndBack()
        {
            var dir = TestFiles.NewFolder("photometry");
            var ies = Path.Combine(dir, "spot.ies");
            // A minimal IES file: the format line, two keyword lines, TILT=NONE, then the numeric
            // lines of the luminaire data.
            File.WriteAllText(ies, string.Join("\r\n",
                "IESNA:LM-63-2002", "[MANUFAC] Test", "[LUMINAIRE] Spot", "TILT=NONE",
                "1 1000 1 3 1 1 2 0.1 0.1 0", "1 1 10", "0 45 90", "0", "100 80 50"));

            var ldt = Path.Combine(dir, "spot.ldt");
            var back = Path.Combine(dir, "back.ies");
            var again = Path.Combine(dir, "again.ldt");
            // IES to LDT, back to IES, and once more to LDT, with each conversion's format chosen
            // by the file's extension.
            PhotometricConverter.Convert(ies, ldt);
            PhotometricConverter.Convert(ldt, back);
            PhotometricConverter.Convert(back, again);

            Assert.Contains("TILT=NONE", File.ReadAllText(back));
            // The two LDT outputs are compared, not the IES input with its rewrite. A second pass
            // through both directions must reproduce the first LDT exactly.
            Assert.Equal(File.ReadAllText(ldt), File.ReadAllText(again));
            // A target extension that is neither photometric format is refused.
            Assert.Throws<NotSupportedException>(() => PhotometricConverter.Convert(ies, Path.Combine(dir, "x.png")));

            // The standard circular opening, equal negative width and length, goes through too.
            var round = Path.Combine(dir, "round.ies");
            // Only the opening's numbers change sign. The same three conversions are then repeated
            // with the extra argument set to true.
            File.WriteAllText(round, File.ReadAllText(ies).Replace(" 0.1 0.1 0", " -0.1 -0.1 0"));
            PhotometricConverter.Convert(round, ldt, true);
            PhotometricConverter.Convert(ldt, back, true);
            PhotometricConverter.Convert(back, again, true);
            Assert.Equal(File.ReadAllText(ldt), File.ReadAllText(again));
        }

        [Fact]
        public void FileVersion_RejectsFbxOlderThan7100()
        {
            var dir = TestFiles.NewFolder("fbx");
            // Builds a file with the binary FBX header text, the version as a 4-byte integer in
            // the machine's byte order, and 16 zero bytes after it.
            string Fbx(string name, int version)
            {
                var path = Path.Combine(dir, name);
                var header = Encoding.ASCII.GetBytes("Kaydara FBX Binary  \0\x1a\0");
                File.WriteAllBytes(path, header.Concat(BitConverter.GetBytes(version)).Concat(new byte[16]).ToArray());
                return path;
            }

            Assert.True(Drawing.Render.FileVersion.IsSupported(Fbx("new.fbx", 7400)));
            // 7400 is accepted and 6100 refused.
            Assert.False(Drawing.Render.FileVersion.IsSupported(Fbx("old.fbx", 6100)));
        }

        [Fact]
        public void Thumbnail_IsMadeFromAPng()
        {
            var dir = TestFiles.NewFolder("thumbnail");
            // A red 200 by 100 picture, wider than tall, so the scaled size shows whether the
            // aspect ratio is kept.
            var png = TestFiles.Png(dir, "wide.png", Color.Red, 200, 100);

            // The longer side is scaled to 64: 200 by 100 becomes 64 by 32, and the pixel at (32,
            // 16) is the centre, which must still be red.
            using (var thumb = Drawing.Thumbnail.ThumbnailFromFile(png, null, null, 64))
            {
                Assert.Equal(new Size(64, 32), thumb.Size);
                Assert.Equal(Color.Red.ToArgb(), ((Bitmap)thumb).GetPixel(32, 16).ToArgb());
                // The cache folder does not exist yet, and the check after the block shows that
                // saving creates it.
                thumb.SaveThumbnail(Path.Combine(dir, "cache", "wide.png"));
            }

            Assert.True(File.Exists(Path.Combine(dir, "cache", "wide.png")));
            // A missing file yields null rather than an exception.
            Assert.Null(Drawing.Thumbnail.ThumbnailFromFile(Path.Combine(dir, "missing.png"), null, null, 64));

            // The picture's record: size, type and alpha, as the asset details show them.
            var info = BitmapInfo.GetBitmapInfo(png);
            Assert.Equal(200, info.Width);
            Assert.Equal(100, info.Height);
            Assert.Equal(BitmapTypes.BMM_TRUE_32, info.Type);
            Assert.True(info.HasAlfa);
            // A missing file yields the default record, with every field at zero.
            Assert.Equal(default(BitmapInfo), BitmapInfo.GetBitmapInfo(Path.Combine(dir, "missing.png")));
            // FreeImage reports an 8-bit palette picture as such (the stand-in reads every picture as 24 or 32 bits).
            Assert.Equal(BitmapTypes.BMM_PALETTED, BitmapFreeImageWrapper.GetBitmapTypes(FreeImageAPI.FREE_IMAGE_TYPE.FIT_BITMAP, FreeImageAPI.FREE_IMAGE_COLOR_TYPE.FIC_PALETTE, 8));
        }

        /// <summary>
        /// The plug-in loads the host's renderers once for the process: a test that needs them loaded from its own
        /// files, or not loaded at all, drops what an earlier test (a window, the preferences) left.
        /// </summary>
        internal static void ForgetLoadedRenderers()
        {
            // Every static non-public field of PluginManager that is neither const nor readonly is
            // set to null, so its next use loads everything again.
            foreach (var field in typeof(PluginManager).GetFields(BindingFlags.Static | BindingFlags.NonPublic))
                if (!field.IsLiteral && !field.IsInitOnly)
                    field.SetValue(null, null);
        }

        [Fact]
        public void PluginManager_ReadsTheShippedRendererAndMaterialFiles()
        {
            // LOCALAPPDATA is XDG_DATA_HOME here; without the two files the plug-in asks for a reinstall.
            ForgetLoadedRenderers();
            var localAppData = TestFiles.NewFolder("localappdata");
            // Saved so that the finally block can restore the variable for the rest of the
            // process.
            var xdgDataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            const string materialQuery = "classOf Standardmaterial != UndefinedClass and Standardmaterial.creatable";
            // Plays the host's script engine for the two renderer queries. Any other script gets
            // no result from this handler.
            EventHandler<EventArgs> host = (sender, e) =>
            {
                if (e is ExecuteMaxScriptEventArgs<object> classes && classes.Script.Contains("RendererClass.Classes"))
                    classes.Result = new object[] { new object[] { "Default_Scanline_Renderer", new object[] { 1, 0 } } };
                else if (e is ExecuteMaxScriptEventArgs<string> current && current.Script == "(classOf renderers.current) as string")
                    current.Result = "Default_Scanline_Renderer";
            };
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", localAppData);
            MaxScript.ExecuteMaxScript += host;
            // The answer to the material query is given through the SDK's table, keyed by the
            // exact script text.
            ManagedServices.MaxscriptSDK.Answers[materialQuery] = true;
            try
            {
                // The folder is still empty, so the first access fails and names the missing
                // renderer file.
                var missing = Assert.Throws<FileNotFoundException>(() => PluginManager.Instance);
                Assert.Contains("Renderer.xml", missing.Message);

                // The files the build ships in data/assets/, where the installer puts them.
                var assets = Directory.CreateDirectory(Path.Combine(localAppData, "Prinotix", "data", "assets")).FullName;
                foreach (var file in new[] { "Renderer.xml", "Material.xml" })
                    File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "assets", file), Path.Combine(assets, file));

                // The host's scanline renderer (class ID 1, 0) is the current one, with its material and the bitmap texture.
                var current = PluginManager.Renderer.CurrentRenderer;
                Assert.Equal(RenderFlags.Scanline, current.RenderFlags);
                Assert.True(current.IsCreatable);
                Assert.Equal("Standardmaterial", current.Material.ClassName);
                Assert.True(current.Texture.IsRealWorldSupport);
                // The default display text and an unknown material name both resolve to the
                // renderer's own material object.
                Assert.Same(current.Material, PluginManager.Material.GetDefaultMaterial(PluginManager.DefaultMaterialDisplayText));
                Assert.Same(current.Material, PluginManager.Material.GetDefaultMaterial("A material the host lacks"));

                // Proxy files are known by their extensions, each with its renderer's flag.
                Assert.Equal(RenderFlags.Corona, PluginManager.Proxy.GetProxyClass(@"C:\models\chair.CPROXY").RenderFlags);
                Assert.True(PluginManager.Proxy.IsProxyExtension("tree.vrmesh"));
                Assert.False(PluginManager.Proxy.IsProxyExtension("tree.max"));
                Assert.Contains(".mod.thea", PluginManager.ProxyExtensions);
                // No renderer is returned for the vrmesh proxy's class, since the host handler
                // above reports only the scanline renderer.
                Assert.Null(PluginManager.Proxy.GetRenderer(PluginManager.Proxy.GetProxyClass("tree.vrmesh")));
            }
            finally
            {
                // Restored even on failure, along with the handler, the answer and the static
                // fields, so later tests start from the plug-in's usual state.
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", xdgDataHome);
                MaxScript.ExecuteMaxScript -= host;
                ManagedServices.MaxscriptSDK.Answers.Remove(materialQuery);
                ForgetLoadedRenderers();
            }
        }
    }
}
