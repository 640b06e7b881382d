/*
 * Runs the ExportToPdf program in this process by calling its non-public static Main through
 * reflection, then opens the PDF it wrote with PdfSharp to check the title, the page count and the
 * image objects on the first page. Another test checks that a short argument list writes no file.
 * A last test logs a line through the logging proxy and polls the log file, read with shared
 * access, until the line appears or a minute passes.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using PdfSharp.Pdf.IO;
using Xunit;

namespace Prinotix.Tests
{
    public class PdfAndLoggingTests
    {
        /// <summary>
        /// Loads the ExportToPdf assembly by name and passes the argument array as Main's single
        /// parameter; an exception thrown in Main arrives wrapped in a TargetInvocationException.
        /// </summary>
        private static void RunExportToPdf(params string[] args)
        {
            var program = Assembly.Load("ExportToPdf").GetType("Prinotix.Pdf.Program");
            program.GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { args });
        }

        [Fact]
        public void ContactSheetIsWrittenFromListFile()
        {
            var dir = TestFiles.NewFolder("pdf");
            var list = Path.Combine(dir, "list.txt");
            // Each line is a picture path, then "::", then its caption.
            File.WriteAllLines(list, new[]
            {
                TestFiles.Png(dir, "a.png", System.Drawing.Color.Red) + "::Red",
                TestFiles.Png(dir, "b.png", System.Drawing.Color.Green) + "::Green",
                TestFiles.Png(dir, "c.png", System.Drawing.Color.Blue) + "::Blue",
            });
            var pdf = Path.Combine(dir, "out.pdf");
            var temp = Path.Combine(dir, "temp");
            Directory.CreateDirectory(temp);

            RunExportToPdf("-filesInfo:" + list, "-title:Sheet", "-bottomText:Bottom", "-outfile:" + pdf, "-columns:3", "-tempDir:" + temp);

            using (var doc = PdfReader.Open(pdf, PdfDocumentOpenMode.Import))
            {
                Assert.Equal("Sheet", doc.Info.Title);
                Assert.Equal(1, doc.PageCount);
                var xobjects = doc.Pages[0].Resources.Elements.GetDictionary("/XObject");
                // With three pictures and three columns, the test expects one image object per
                // picture in the page's XObject dictionary.
                Assert.Equal(3, xobjects.Elements.Count);
            }
            // The export is expected to delete its temp folder once it is done.
            Assert.False(Directory.Exists(temp));
        }

        [Fact]
        public void ContactSheetSkipsAMissingPicture()
        {
            var dir = TestFiles.NewFolder("pdf-missing");
            var list = Path.Combine(dir, "list.txt");
            File.WriteAllLines(list, new[] { TestFiles.Png(dir, "a.png", System.Drawing.Color.Red) + "::Red", Path.Combine(dir, "missing.png") + "::Missing" });
            var pdf = Path.Combine(dir, "out.pdf");

            RunExportToPdf("-filesInfo:" + list, "-title:Sheet", "-bottomText:Bottom", "-outfile:" + pdf, "-columns:3", "-tempDir:" + Path.Combine(dir, "temp"));

            using (var doc = PdfReader.Open(pdf, PdfDocumentOpenMode.Import))
            {
                // Only a.png exists, so a single image object is expected on the page.
                Assert.Equal(1, doc.Pages[0].Resources.Elements.GetDictionary("/XObject").Elements.Count);
            }
        }

        [Fact]
        public void ContactSheetNeedsSixArguments()
        {
            var dir = TestFiles.NewFolder("pdf-short");
            var pdf = Path.Combine(dir, "out.pdf");
            // Only five arguments are passed, with -tempDir left off, so no PDF should appear.
            RunExportToPdf("-filesInfo:x", "-title:t", "-bottomText:b", "-outfile:" + pdf, "-columns:3");
            Assert.False(File.Exists(pdf));
        }

        [Fact]
        public void LoggingProxyWritesThroughLoggingAssembly()
        {
            var log = Prinotix.Proxy.Logging.Instance;
            var name = "test-" + Guid.NewGuid().ToString("N");
            // Another test may have logged first (the database connectors log); the name is fixed then.
            try { log.SetLogFileName(name); } catch (InvalidOperationException) { name = "prinotix"; }
            log.Info("hello from the proxy");
            // The log file sits in the logger's folder, named after the chosen name plus ".log".
            var file = Path.Combine(log.Directory, name + ".log");
            // The logging assembly writes from a queue of its own: on a loaded machine the line may take a while.
            for (var waited = Stopwatch.StartNew(); waited.Elapsed < TimeSpan.FromSeconds(60) && !ReadShared(file).Contains("hello from the proxy"); Thread.Sleep(100))
            {
            }
            Assert.Contains("|Info|  hello from the proxy", ReadShared(file));
        }

        /// <summary>
        /// Returns an empty string while the file is absent, so the polling loop keeps waiting.
        /// FileShare.ReadWrite lets the read succeed while the logger still holds the file open for
        /// writing.
        /// </summary>
        private static string ReadShared(string file)
        {
            if (!File.Exists(file)) return string.Empty;
            using (var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new StreamReader(stream))
                return reader.ReadToEnd();
        }
    }
}
