/*
 * Exercises the icon part of the tree's palette on the Models tab: adding SVG sets and fonts,
 * giving folders an icon that outlasts a restart, removing a set, and the AI-backed auto-assign
 * and embedding scanner. Each test runs on the UI thread, drops a folder holding Chairs and Tables
 * on the Models tree, selects both and opens the palette through Open. The dialogs an action
 * raises are answered by Answer. Its timer finds the open modal forms, records the text of
 * messages and questions, types file names into file dialogs and clicks each dialog's accept
 * button. The AI tests fake the engine with an empty tray executable.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Prinotix.Configuration;
using Prinotix.Forms.ShellControls;
using Prinotix.Manager;
using Prinotix.Manager.ColorProvider;
using Prinotix.Manager.Controls.ToolMenuStrip;
using Prinotix.Manager.ShellControls;
using Prinotix.Shared;
using Prinotix.Tests.Browser;
using Xunit;

namespace Prinotix.Tests.Host
{
    using Resources = Prinotix.Manager.Localization.Properties.Resources;

    /// <summary>The icon part of the tree strip's palette, in the Models tab: the icon sets and the folders' icons.</summary>
    public class MainWindowIconTests
    {
        [Fact]
        public void AddSvg_MakesASetThatTheChooserListsWithItsIcons_TheSameFilesAgainAddNothing_AndUnreadableFilesAreSaid()
        {
            Ui.Run(() =>
            {
                var svgs = Svgs("add-svg");
                using var form = MainWindow.Open();
                var palette = Open(form, Folder("add-svg-folders"));

                // notes.svg is text rather than a picture, so adding it alone must show the
                // can't-add message and nothing else.
                Assert.Equal(new[] { Resources.NodeColorsPanel_CantAddSvgFilesMessage },
                    Answer(new[] { Path.Combine(Path.GetDirectoryName(svgs[0]), "notes.svg") }, () => Manage(palette, Resources.NodeColorsPanel_AddSvg)));
                // The three shape files make one set, named after their folder and selected in the
                // chooser at once.
                Answer(svgs, () => Manage(palette, Resources.NodeColorsPanel_AddSvg));
                var set = Assert.IsType<IconsLoader.FontData>(palette.comboBoxIcons.SelectedItem);
                Assert.Equal(Path.GetFileName(Path.GetDirectoryName(svgs[0])), set.Name);
                Assert.Equal(3, Icons(palette).Items.Count);

                // Adding the same files again must add neither a set to the chooser nor more icons
                // to the set in the database.
                var sets = palette.comboBoxIcons.Items.Count;
                Answer(svgs, () => Manage(palette, Resources.NodeColorsPanel_AddSvg));
                Assert.Equal(sets, palette.comboBoxIcons.Items.Count);
                Assert.Equal(3, form.TreeNodesData.ColorProvider.LoadIcons(set.ID).Rows.Count);
                palette.ButtonClose.PerformClick();
            });
        }

        [Fact]
        public void AClickedIcon_GoesToBothSelectedFolders_AndIsKeptForTheNextStart_TillTheIconsAreReset()
        {
            Ui.Run(() =>
            {
                var svgs = Svgs("assign-svg");
                var dir = Folder("assign-folders");
                long icon;
                using (var form = MainWindow.Open())
                {
                    var palette = Open(form, dir);
                    Answer(svgs, () => Manage(palette, Resources.NodeColorsPanel_AddSvg));
                    // Activating the first icon assigns it to both selected folders, and its id
                    // becomes their image key.
                    icon = Activate(Icons(palette).Items[0]);
                    palette.ButtonClose.PerformClick();
                    Assert.All(Subfolders(form, dir), folder => Assert.Equal(icon.ToString(), folder.ImageKey));
                }

                // A second window must read the assignment back and draw both folders with it.
                using (var form = MainWindow.Open())
                {
                    var folders = Subfolders(form, dir);
                    // Both are drawn with the icon as soon as their folder is opened.
                    Assert.All(folders, folder => Assert.Equal(icon.ToString(), folder.ImageKey));
                    // The icon must also be loaded into the tree's image list under that key.
                    Assert.True(folders[0].TreeView.ImageList.Images.ContainsKey(icon.ToString()));
                    Select(folders);
                    var palette = MainWindowTreeTests.Palette(form);
                    // The reset goes to the two folders that Select made the selection again.
                    MainWindowTreeTests.Click(Links(palette).Single(link => link.Text == Resources.NodeColorsPanel_ResetIconsToDefault), 3, 5);
                    palette.ButtonClose.PerformClick();
                    Assert.All(folders, folder => Assert.Equal(folder.DefaultImageKey, folder.ImageKey));
                }

                // A third window shows that the reset held: no folder uses the icon any more.
                using (var form = MainWindow.Open())
                    Assert.All(Subfolders(form, dir), folder => Assert.NotEqual(icon.ToString(), folder.ImageKey));
            });
        }

        [Fact]
        public void RemoveCurrentSet_AsksAndThenTakesTheSetAndItsIconsOut_TheFoldersGettingTheirDefaultImagesBack()
        {
            Ui.Run(() =>
            {
                var svgs = Svgs("remove-svg");
                var dir = Folder("remove-folders");
                using var form = MainWindow.Open();
                var palette = Open(form, dir);
                Answer(svgs, () => Manage(palette, Resources.NodeColorsPanel_AddSvg));
                var set = (IconsLoader.FontData)palette.comboBoxIcons.SelectedItem;
                // An icon of the set is assigned first, so removing the set must also clear it
                // from the folders.
                Activate(Icons(palette).Items[0]);

                // Answer clicks Yes on the removal question, which must be the only text shown.
                Assert.Equal(new[] { Resources.NodeColorsPanel_RemoveSetFromDatabaseQuestion },
                    Answer(null, () => Manage(palette, Resources.NodeColorsPanel_RemoveCurrentSet)));
                Assert.DoesNotContain(palette.comboBoxIcons.Items.Cast<IconsLoader.FontData>(), listed => listed.ID == set.ID);
                Assert.Equal(0, form.TreeNodesData.ColorProvider.LoadIcons(set.ID).Rows.Count);
                Assert.All(Subfolders(form, dir), folder => Assert.Equal(folder.DefaultImageKey, folder.ImageKey));
                palette.ButtonClose.PerformClick();
            });
        }

        [Fact]
        public void AddFont_MakesASetOfTheFontsCharacters_TheSameFileAgainIsAlreadyInTheDatabase_AndNoFontAddsNothing()
        {
            Ui.Run(() =>
            {
                var dir = TestFiles.NewFolder("add-font");
                // The test's own font, made unlike any other stored by the bytes after its tables.
                var font = Path.Combine(dir, "tiny.ttf");
                File.WriteAllBytes(font, Database.IconFontTests.TinyFont().Concat(Guid.NewGuid().ToByteArray()).ToArray());
                var broken = Path.Combine(dir, "broken.ttf");
                File.WriteAllText(broken, "no font");
                using var form = MainWindow.Open();
                var palette = Open(form, Folder("add-font-folders"));
                var sets = palette.comboBoxIcons.Items.Count;

                // A file that is not a font shows no message and adds no set.
                Assert.Empty(Answer(new[] { broken }, () => Manage(palette, Resources.NodeColorsPanel_AddFont)));
                Assert.Equal(sets, palette.comboBoxIcons.Items.Count);

                Assert.Equal(new[] { Resources.NodeColorsPanel_AddFontToDatabaseMessage }, Answer(new[] { font }, () => Manage(palette, Resources.NodeColorsPanel_AddFont)));
                var set = Assert.IsType<IconsLoader.FontData>(palette.comboBoxIcons.SelectedItem);
                // The set takes the file's name without its extension, and its icons' tooltips
                // must be the font's two characters, home and star.
                Assert.Equal("tiny", set.Name);
                Assert.Equal(new[] { "home", "star" }, Icons(palette).Items.Cast<ListViewItem>().Select(item => item.ToolTipText));

                // Adding the same file again is reported as already stored, and the chooser keeps
                // one set more than at the start.
                Assert.Equal(new[] { Resources.NodeColorsPanel_FontAlreadyInDatabaseMessage }, Answer(new[] { font }, () => Manage(palette, Resources.NodeColorsPanel_AddFont)));
                Assert.Equal(sets + 1, palette.comboBoxIcons.Items.Count);
                palette.ButtonClose.PerformClick();
            });
        }

        [Fact]
        public void WhereTheAiIsInstalled_AutoAssignAndTheSuggestionsRunAndFindNothingHere()
        {
            Ui.Run(() =>
            {
                using var form = MainWindow.Open();
                // The AI tray's program counts the AI engine as installed (made after the start, so no embedding scanner runs
                // beside the other tests); the classifier here gives no icon an embedding.
                var tray = Path.Combine(Prinotix.Shared.AssetAI.Constants.RootPath, "bin", "Prinotix.AssetAI.Tray.exe");
                Directory.CreateDirectory(Path.GetDirectoryName(tray));
                File.WriteAllText(tray, string.Empty);
                try
                {
                    var palette = Open(form, Folder("auto-assign-folders"));
                    // The AI-suggested set is chosen; with no embeddings it lists no icon.
                    palette.comboBoxIcons.SelectedItem = palette.comboBoxIcons.Items.Cast<IconsLoader.FontData>().Single(set => set.Name == Resources.NodeColorsPanel_AiSuggested);
                    Assert.Empty(Icons(palette).Items);

                    var auto = Links(palette).Single(link => link.Text == Resources.NodeColorsPanel_AutoAssignToSelection);
                    // Auto-assign reports its count through the result format, which is 0 here.
                    Assert.Equal(new[] { string.Format(Resources.NodeColorsPanel_AutoAssignResultFormat, 0) }, Answer(null, () => MainWindowTreeTests.Click(auto, 3, 5)));
                    palette.ButtonClose.PerformClick();
                }
                finally
                {
                    // The tray file is deleted even when an assertion fails, so later tests do not
                    // find the engine installed.
                    File.Delete(tray);
                }
            });
        }

        [Fact]
        public void TheEmbeddingScanner_SendsTheAddedSvgIconsDrawn()
        {
            Ui.Run(() =>
            {
                // The AI tray's program counts the AI engine as installed, so the window starts the embedding scanner; the
                // test plays the AI service's query pipe and counts the colours of each picture the scanner sends it.
                var tray = Path.Combine(Prinotix.Shared.AssetAI.Constants.RootPath, "bin", "Prinotix.AssetAI.Tray.exe");
                Directory.CreateDirectory(Path.GetDirectoryName(tray));
                File.WriteAllText(tray, string.Empty);
                // Maps each icon id to the number of distinct colours in the picture sent for it;
                // the service thread fills it while the test reads it.
                var colours = new ConcurrentDictionary<long, int>();
                using var done = new System.Threading.CancellationTokenSource();
                // A background thread cannot keep the test process alive if it stays blocked on
                // the pipe.
                var service = new System.Threading.Thread(() => AnswerAnalyses(colours, done.Token)) { IsBackground = true };
                service.Start();
                try
                {
                    using var form = MainWindow.Open();
                    var palette = Open(form, Folder("scanner-folders"));
                    Answer(Svgs("scanner-svg"), () => Manage(palette, Resources.NodeColorsPanel_AddSvg));
                    var icons = Icons(palette).Items.Cast<ListViewItem>().Select(icon => (long)icon.Tag).ToArray();
                    palette.ButtonClose.PerformClick();
                    // Waits up to 60 s for every added icon to have been sent.
                    Ui.Pump(60000, () => icons.All(colours.ContainsKey));
                    // More than one colour shows that the icon was drawn, not sent as a blank
                    // picture.
                    Assert.All(icons, icon => Assert.True(colours.TryGetValue(icon, out var count) && count > 1, $"icon {icon}: {count} colours"));
                }
                finally
                {
                    File.Delete(tray);
                    done.Cancel();
                    // AnswerAnalyses blocks in WaitForConnection, so one last connection after
                    // Cancel wakes it to see the token and end.
                    using (var last = new NamedPipeClientStream(".", AssetAIQuery.QueryPipeName, PipeDirection.InOut))
                        last.Connect(5000);
                    service.Join(5000);
                }
            });
        }

        /// <summary>A folder with the subfolders Chairs and Tables.</summary>
        private static string Folder(string name)
        {
            var dir = Directory.CreateDirectory(Path.Combine(TestFiles.NewFolder(name), "models")).FullName;
            Directory.CreateDirectory(Path.Combine(dir, "Chairs"));
            Directory.CreateDirectory(Path.Combine(dir, "Tables"));
            return dir;
        }

        /// <summary>The folder dropped on the Models tree, its two subfolders selected and the palette opened on them.</summary>
        private static NodeColorsPanel Open(MainForm form, string dir)
        {
            MainWindow.Drop(MainWindow.Tab(form, AssetCategory.Models), dir);
            Select(Subfolders(form, dir));
            return MainWindowTreeTests.Palette(form);
        }

        /// <summary>The subfolders of the Models tree's folder, shown.</summary>
        private static FolderBase[] Subfolders(MainForm form, string dir)
        {
            // Find with false searches only the tree's top nodes, where the dropped folder sits.
            var folder = MainWindow.Tab(form, AssetCategory.Models).Nodes.Find(dir, false).Single();
            folder.Expand();
            return folder.Nodes.Cast<FolderBase>().ToArray();
        }

        /// <summary>Selects the folders together, as a click and a Ctrl+click do.</summary>
        private static void Select(FolderBase[] folders)
        {
            var tree = (TreeViewBase)folders[0].TreeView;
            tree.SelectedNode = folders[0];
            tree.SelectedNodes = folders;
        }

        /// <summary>Three SVG files of their own (a circle, a square and a star) in a new folder, and a text file that is no SVG beside them.</summary>
        internal static string[] Svgs(string name)
        {
            // A random six-character folder name keeps each call's files apart from those of
            // earlier calls.
            var dir = Directory.CreateDirectory(Path.Combine(TestFiles.NewFolder(name), "icons-" + Guid.NewGuid().ToString("N").Substring(0, 6))).FullName;
            File.WriteAllText(Path.Combine(dir, "notes.svg"), "no picture");
            var shapes = new Dictionary<string, string>
            {
                ["circle"] = "<circle cx=\"12\" cy=\"12\" r=\"9\"/>",
                ["square"] = "<rect x=\"4\" y=\"4\" width=\"16\" height=\"16\"/>",
                ["star"] = "<path d=\"M12 2l3 7h7l-5.5 4.5 2 7.5-6.5-4.5-6.5 4.5 2-7.5L2 9h7z\"/>"
            };
            // Each set's files are its own: the database keeps one icon of a picture.
            return shapes.Select(shape =>
            {
                var file = Path.Combine(dir, shape.Key + ".svg");
                // The folder path, written as an XML comment, makes each call's files differ;
                // notes.svg is not returned.
                File.WriteAllText(file, $"<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\"><!-- {dir} -->{shape.Value}</svg>");
                return file;
            }).ToArray();
        }

        /// <summary>Clicks the icon (the list activates an item on one click); returns its id.</summary>
        internal static long Activate(ListViewItem icon)
        {
            // The item is made selected and focused, so the activate handler, invoked through
            // reflection, acts on it.
            icon.Focused = icon.Selected = true;
            typeof(ListView).GetMethod("OnItemActivate", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(icon.ListView, new object[] { EventArgs.Empty });
            return (long)icon.Tag;
        }

        /// <summary>
        /// The AI service's answer to the pictures it is asked to analyse, each with an embedding; the colours of each
        /// picture named by an icon id are counted under that id. Ends with the first connection after it is cancelled.
        /// </summary>
        private static void AnswerAnalyses(ConcurrentDictionary<long, int> colours, System.Threading.CancellationToken done)
        {
            while (!done.IsCancellationRequested)
            {
                // One instance at a time: each pass serves one connection and disposes its pipe
                // before the next is opened.
                using var pipe = new NamedPipeServerStream(AssetAIQuery.QueryPipeName, PipeDirection.InOut, 1);
                pipe.WaitForConnection();
                var reader = new StreamReader(pipe, Encoding.UTF8);
                // A connection with another header gets no answer, and the loop opens a new pipe.
                if (reader.ReadLine() != AssetAIQuery.ImagesRequestHeader)
                    continue;
                var results = AssetAIQuery.ReadRequestBody(reader).Select(path =>
                {
                    using (var picture = new Bitmap(path))
                        if (long.TryParse(Path.GetFileNameWithoutExtension(path), out var icon))
                            colours[icon] = Enumerable.Range(0, picture.Width * picture.Height)
                                .Select(i => picture.GetPixel(i % picture.Width, i / picture.Width).ToArgb()).Distinct().Count();
                    // Every picture is answered as analysed, each with the same two-value
                    // embedding.
                    return new AssetAIQuery.ExternalImageAnalysis { Path = path, Success = true, Embedding = new[] { 1f, 0f } };
                }).ToList();
                // The writer uses UTF-8 without a byte order mark and flushes each write into the
                // pipe.
                AssetAIQuery.WriteResponse(new StreamWriter(pipe, new UTF8Encoding(false)) { AutoFlush = true }, results);
            }
        }

        /// <summary>Clicks "Manage icons sets" and the entry of its menu.</summary>
        internal static void Manage(NodeColorsPanel palette, string entry)
        {
            var manage = Links(palette).Single(link => link.Text == Resources.NodeColorsPanel_ManageIconsSets);
            MainWindowTreeTests.Click(manage, 3, 5);
            // The entry is clicked on the menu that the link's click opened, and then the menu is
            // closed.
            manage.ContextMenuStrip.Items.Cast<ToolStripItem>().Single(item => item.Text == entry).PerformClick();
            manage.ContextMenuStrip.Close();
        }

        /// <summary>
        /// Runs the action, answering its dialogs as the user does: the file dialog with the files, the set's name as offered, a
        /// question with Yes, a message with OK; returns the messages and questions shown.
        /// </summary>
        internal static List<string> Answer(string[] files, Action action)
        {
            var messages = new List<string>();
            // A Windows Forms timer ticks on the UI thread, so it keeps running while the action's
            // modal dialog pumps messages.
            using var timer = new Timer { Interval = 200 };
            timer.Tick += (sender, e) =>
            {
                // Only modal forms with an accept button are handled; ToArray copies the list
                // before the clicks close forms.
                foreach (var dialog in Application.OpenForms.Cast<Form>().Where(open => open.Modal && open.AcceptButton != null).ToArray())
                {
                    // Message boxes and file dialogs are told apart by their runtime type names,
                    // and the message text is read from the private msgbox_text field.
                    if (dialog.GetType().Name == "MessageBoxForm")
                        messages.Add((string)dialog.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dialog));
                    else if (dialog.GetType().Name == "DialogForm")
                        Descendants(dialog).OfType<ComboBox>().First(box => box.DropDownStyle == ComboBoxStyle.DropDown).Text =
                            string.Join(" ", files.Select(file => $"\"{file}\""));
                    dialog.AcceptButton.PerformClick();
                }
            };
            timer.Start();
            // The action runs while the timer answers its dialogs; disposing the timer on return
            // stops it.
            action();
            return messages;
        }

        /// <summary>
        /// The palette must hold exactly one ListView, or Single throws.
        /// </summary>
        internal static ListView Icons(NodeColorsPanel palette) => Descendants(palette).OfType<ListView>().Single();

        private static IEnumerable<LinkLabel> Links(NodeColorsPanel palette) => Descendants(palette).OfType<LinkLabel>();

        /// <summary>
        /// Walks depth-first, each child coming before its own children.
        /// </summary>
        private static IEnumerable<Control> Descendants(Control parent) =>
            parent.Controls.Cast<Control>().SelectMany(child => new[] { child }.Concat(Descendants(child)));
    }
}
