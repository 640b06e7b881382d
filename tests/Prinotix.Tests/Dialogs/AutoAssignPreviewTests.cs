/*
 * Drives the automatic preview assignment dialog from start to finish. Its input is folders of
 * small model files and generated images, and the tests check which image paths reach the gallery
 * write. Most tests subscribe a handler to the static MaxScript.AddToGalleryDatabase event that
 * plays the host: it records the batch of model-to-images pairs, and it is removed in a finally
 * block so that later tests find no stray subscriber. Runs go through Run, which builds the form,
 * adds a folder with its subfolders and the .max extension, and clicks Start. StopAtTheFirstInput
 * instead queues a stop behind the start. Tests that switch SuffixEnum to "Default" put the saved
 * value back afterwards, because the setting lives for the whole process.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Prinotix.Manager.Assets.AssignPreviews;
using Prinotix.MaxOps;
using Prinotix.Tests.Browser;
using Xunit;

namespace Prinotix.Tests.Dialogs
{
    public class AutoAssignPreviewTests
    {
        [Fact]
        public void PreviewImagesArePairedWithTheModelsOfAFolder()
        {
            // Two sibling folders, each with one model, so a single run covers more than one
            // folder.
            var root = TestFiles.NewFolder("auto-assign");
            var chairs = Directory.CreateDirectory(Path.Combine(root, "chairs")).FullName;
            var tables = Directory.CreateDirectory(Path.Combine(root, "tables")).FullName;
            var armchair = Path.Combine(chairs, "armchair.max");
            var oakTable = Path.Combine(tables, "oak_table.max");
            File.WriteAllText(armchair, "model");
            File.WriteAllText(oakTable, "model");
            // armchair.jpg matches its model by the exact base name, and oak_table_preview.png by
            // the model's name plus a suffix. unrelated_photo.jpg shares no base name with either
            // model, so it must appear in neither list.
            var armchairPreview = TestFiles.Png(chairs, "armchair.jpg", Color.Red);
            var oakTablePreview = TestFiles.Png(tables, "oak_table_preview.png", Color.Blue);
            TestFiles.Png(tables, "unrelated_photo.jpg", Color.Green);

            // The host's part: the gallery write that the main window does for the dialog.
            var written = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
            // Every pair of the batch is recorded, with later batches overwriting a model's
            // earlier entry.
            EventHandler<AddToDatabaseEventArgs> host = (sender, e) =>
            {
                foreach (var pair in e.BatchData)
                {
                    written[pair.Key] = pair.Value;
                    // Fills WrittenFiles with the count of images for each model, the part of the
                    // args the host hands back after its write. The other tests leave it empty.
                    e.WrittenFiles[pair.Key] = pair.Value.Count;
                }
            };
            // The event is static, so the handler stays attached across tests unless the finally
            // block removes it, even when the run throws.
            MaxScript.AddToGalleryDatabase += host;
            try
            {
                // Run blocks until the dialog's run ends, so the dictionary is complete when the
                // assertions read it.
                Run(root);
            }
            finally
            {
                MaxScript.AddToGalleryDatabase -= host;
            }

            Assert.Equal(new[] { armchairPreview }, written[armchair]);
            Assert.Equal(new[] { oakTablePreview }, written[oakTable]);
            // Exactly two keys: the unrelated photo produced no third entry under any model.
            Assert.Equal(2, written.Count);
        }

        [Fact]
        public void ADefaultRunPairsPreviewImagesWithTheModelsOfAFolderAndItsSubfolders()
        {
            var root = TestFiles.NewFolder("auto-assign-default-folder");
            var chairs = Directory.CreateDirectory(Path.Combine(root, "chairs")).FullName;
            var table = Path.Combine(root, "table.max");
            var chair = Path.Combine(chairs, "chair.max");
            File.WriteAllText(table, "model");
            File.WriteAllText(chair, "model");
            var tablePreview = TestFiles.Png(root, "table.jpg", Color.Blue);
            var chairPreview = TestFiles.Png(chairs, "chair.jpg", Color.Red);
            var written = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
            EventHandler<AddToDatabaseEventArgs> host = (sender, e) =>
            {
                foreach (var pair in e.BatchData)
                    written[pair.Key] = pair.Value;
            };
            // The current suffix method is saved so that the finally block can restore it for the
            // tests that follow.
            var suffixMethod = Manager.Assets.AssignPreviews.Properties.Settings.Default.SuffixEnum;
            Manager.Assets.AssignPreviews.Properties.Settings.Default.SuffixEnum = "Default";
            MaxScript.AddToGalleryDatabase += host;
            try
            {
                // The table sits in the root and the chair in a subfolder, so the assertions check
                // that the default method reaches both levels.
                Run(root);
            }
            finally
            {
                MaxScript.AddToGalleryDatabase -= host;
                Manager.Assets.AssignPreviews.Properties.Settings.Default.SuffixEnum = suffixMethod;
            }

            Assert.Equal(new[] { tablePreview }, written[table]);
            Assert.Equal(new[] { chairPreview }, written[chair]);
        }

        /// <summary>
        /// The dialog is opened on single files rather than on a folder, as the list's command
        /// does.
        /// </summary>
        [Fact]
        public void PreviewImagesArePairedWithTheModelsSelectedInTheList()
        {
            var root = TestFiles.NewFolder("auto-assign-files");
            var armchair = Path.Combine(root, "armchair.max");
            File.WriteAllText(armchair, "model");
            var preview = TestFiles.Png(root, "armchair.jpg", Color.Red);
            var written = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
            EventHandler<AddToDatabaseEventArgs> host = (sender, e) =>
            {
                foreach (var pair in e.BatchData)
                    written[pair.Key] = pair.Value;
            };
            MaxScript.AddToGalleryDatabase += host;
            try
            {
                // As the list's command opens it: the selected files, and the tab's model extensions.
                using var form = new AutoAssignPreviewForm(Product.Plugin.ProjectManager_4, () => Array.Empty<long>(), false);
                // Files are added before the extensions, in the same order Run uses for folders.
                form.AddFiles(new[] { armchair });
                form.AddAssetExtensions(new[] { ".max" });
                form.Show();
                // ConvertImagesTests.Find searches the form's controls for the first button with
                // this name.
                ConvertImagesTests.Find<System.Windows.Forms.Button>(form, b => b.Name == "buttonStart").PerformClick();
            }
            finally
            {
                MaxScript.AddToGalleryDatabase -= host;
            }

            Assert.Equal(new[] { preview }, written[armchair]);
        }

        [Fact]
        public void RegeneratedPdfImagesReplaceTheModelsOldGalleryLinksInTheMainWindow()
        {
            var root = TestFiles.NewFolder("auto-assign-pdf");
            var chair = Path.Combine(root, "chair.max");
            File.WriteAllText(chair, "model");
            var images = Directory.CreateDirectory(Path.Combine(root, "pdf-images")).FullName;
            // The PDF converter's images of the model, in a folder its marker calls current.
            File.WriteAllText(Path.Combine(images, ".prinotix-pdf-images"), "4");
            var replaced = TestFiles.Png(images, "chair_1.jpg", Color.Red);
            var messages = new List<string>();

            // Ui.Run runs the body on a UI thread, where the main window and the message boxes it
            // may raise can run.
            Ui.Run(() =>
            {
                // The main window writes the gallery (the host example's window); the run is made again on the same
                // images, which are all linked already, then once the catalogue's images are regenerated under another name.
                using var window = Host.MainWindow.Open();
                // Every message box raised during the runs is answered and its text collected, so
                // the assertion below can require that none appeared.
                using var answer = Host.ApiTests.AnswerMessageBoxes(messages);
                Run(root);
                // A second run on images that are already linked must pass without raising a
                // message box.
                Run(root);
                // The old image is removed and a new one with another name takes its place, so the
                // third run sees a changed set of images.
                File.Delete(replaced);
                var regenerated = TestFiles.Png(images, "chair_2.jpg", Color.Blue);
                Run(root);

                var db = window.PluginContext.DataBase;
                Assert.Empty(messages);
                // Only the regenerated image may be linked, so the third run must have dropped the
                // link to chair_1.jpg rather than added a second one.
                Assert.Equal(new[] { regenerated },
                    db.GetDbService().GetGalleryShortCuts(db.GetFilesItemData(new List<string> { chair }).Single().Id, useCache: false));
            });
        }

        [Fact]
        public void StopDuringTheFirstOfTwoFoldersEndsTheRunThere()
        {
            var root = TestFiles.NewFolder("auto-assign-stop");
            // Two folders, each with the same model name, so a stop that works ends the run before
            // the second folder is counted.
            var folders = new[] { "chairs", "tables" }.Select(name => Directory.CreateDirectory(Path.Combine(root, name)).FullName).ToArray();
            foreach (var folder in folders)
            {
                File.WriteAllText(Path.Combine(folder, "chair.max"), "model");
                // Two previews of the model: the run looks for a stop while it sorts them out.
                TestFiles.Png(folder, "chair.jpg", Color.Red);
                TestFiles.Png(folder, "chair_2.jpg", Color.Blue);
            }

            Ui.Run(() =>
            {
                using var form = new AutoAssignPreviewForm(Product.Plugin.ProjectManager_4, () => Array.Empty<long>(), true);
                form.AddDirectories(folders, false);
                form.AddAssetExtensions(new[] { ".max" });
                form.Show();
                StopAtTheFirstInput(form);

                // The summary is formatted with 1 processed item and an empty second argument, so
                // StartsWith compares only the text up to that argument. The label must therefore
                // report one item, not two.
                Assert.StartsWith(string.Format(Prinotix.Manager.Localization.Properties.Resources.AssignPreviews_ProcessedSummary, 1, string.Empty),
                    ConvertImagesTests.Find<System.Windows.Forms.Label>(form, label => label.Name == "labelProgress").Text);
            });
        }

        [Fact]
        public void StopDuringTheFirstOfTwoFolderGroupsOfADefaultRunWritesNothingForTheSecond()
        {
            var root = TestFiles.NewFolder("auto-assign-stop-default");
            var lamps = Directory.CreateDirectory(Path.Combine(root, "lamps")).FullName;
            var chairs = Directory.CreateDirectory(Path.Combine(root, "chairs")).FullName;
            var lamp = Path.Combine(lamps, "lamp.max");
            var chair = Path.Combine(chairs, "chair.max");
            File.WriteAllText(lamp, "model");
            File.WriteAllText(chair, "model");
            // The lamp has only a loose photo, which the free images fallback looks at (and for a stop); the chair has its own preview.
            TestFiles.Png(lamps, "photo.jpg", Color.Green);
            TestFiles.Png(chairs, "chair.jpg", Color.Red);
            var written = new List<string>();
            // Only the model paths of each batch are collected, because this test asserts only
            // that there were none.
            EventHandler<AddToDatabaseEventArgs> host = (sender, e) => written.AddRange(e.BatchData.Keys);
            var suffixMethod = Manager.Assets.AssignPreviews.Properties.Settings.Default.SuffixEnum;
            Manager.Assets.AssignPreviews.Properties.Settings.Default.SuffixEnum = "Default";
            MaxScript.AddToGalleryDatabase += host;
            try
            {
                Ui.Run(() =>
                {
                    using var form = new AutoAssignPreviewForm(Product.Plugin.ProjectManager_4, () => Array.Empty<long>(), false);
                    // The lamp comes first, so the stop arrives while its free-images fallback
                    // runs, before the chair's group is written.
                    form.AddFiles(new[] { lamp, chair });
                    form.AddAssetExtensions(new[] { ".max" });
                    form.Show();
                    StopAtTheFirstInput(form);
                });
            }
            finally
            {
                MaxScript.AddToGalleryDatabase -= host;
                Manager.Assets.AssignPreviews.Properties.Settings.Default.SuffixEnum = suffixMethod;
            }

            // Mapping to file names changes only how a failure is shown: the list must be empty,
            // with nothing written for either model.
            Assert.Empty(written.Select(Path.GetFileName));
        }

        /// <summary>
        /// Starts the dialog's run; the user clicks Stop, and Yes to its question, as soon as the running dialog takes input.
        /// </summary>
        private static void StopAtTheFirstInput(AutoAssignPreviewForm form)
        {
            // The same button both starts the run and takes the stop click while the run goes on.
            var start = ConvertImagesTests.Find<System.Windows.Forms.Button>(form, b => b.Name == "buttonStart");
            // The timer ticks on the UI thread every 100 ms and answers any open message box with
            // Yes. The using statement disposes it when the method returns, after the run has
            // ended.
            using var yes = new System.Windows.Forms.Timer { Interval = 100 };
            yes.Tick += (sender, e) => System.Windows.Forms.Application.OpenForms.Cast<System.Windows.Forms.Form>()
                .Where(box => box.GetType().Name == "MessageBoxForm").ToList().ForEach(box => box.DialogResult = System.Windows.Forms.DialogResult.Yes);
            yes.Start();
            // The queued click is posted before the run starts, so it is handled as soon as the
            // running dialog pumps messages. Posted after PerformClick, it would only run once the
            // run had finished.
            form.BeginInvoke((Action)start.PerformClick);
            // This click starts the run synchronously and returns when the run ends, stopped by
            // the queued click.
            start.PerformClick();
        }

        /// <summary>Runs the dialog on the models of a folder and its subfolders, as its Start button does.</summary>
        private static void Run(string root)
        {
            // The form is disposed after each run, so successive calls in one test each start from
            // a new dialog. Its last constructor argument is true here, while the file-list tests
            // pass false.
            using (var form = new AutoAssignPreviewForm(Product.Plugin.ProjectManager_4, () => Array.Empty<long>(), true))
            {
                // The second argument is true, so subfolders are taken in. The stop test passes
                // false for its two folders.
                form.AddDirectories(new[] { root }, true);
                form.AddAssetExtensions(new[] { ".max" });
                form.Show();
                ConvertImagesTests.Find<System.Windows.Forms.Button>(form, b => b.Name == "buttonStart").PerformClick();
            }
        }
    }
}
