/*
 * Entry point that turns command-line arguments and a file list into a thumbnail PDF. It reads six
 * prefixed positional arguments and an optional font name, then prepares fonts. It parses the list
 * file into paired file and caption arrays. It fills the static Document that Images also reads,
 * saves and opens it, and finally deletes the temporary directory.
 */
namespace Prinotix.Pdf;

using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

using Prinotix.Manager.Localization.Properties;

using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;


internal sealed class Program {
    /// <summary>
    /// Splits parameter values on "::", the same separator the list file uses.
    /// </summary>
    static readonly Regex parametersRegex = new("::");

    /// <summary>
    /// Shared with Images, which reads it for bookmarks and page numbers, so it must be assigned
    /// before DrawPage runs.
    /// </summary>
    internal static PdfDocument Document;

    #region Methods (2)

    private static void Main(string[] args) {
        Bootstrapper.InitializeDependencies();
        // With fewer than six arguments the program exits without output. Their order is fixed:
        // filesInfo, title, bottomText, outfile, columns, tempDir.
        if (args.Length < 6) {
            return;
        }

        var currentArgsPos = 0;
        var filesInfo = GetParameters(args[currentArgsPos++], "-filesInfo:")[0];
        var title = args[currentArgsPos++].Replace("-title:", string.Empty).TrimEnd();
        var bottomText = args[currentArgsPos++].Replace("-bottomText:", string.Empty).TrimEnd();
        var outFileName = args[currentArgsPos++].Replace("-outfile:", string.Empty).TrimEnd();
        // int.Parse throws FormatException if the value is not a whole number.
        var columns = int.Parse(GetParameters(args[currentArgsPos++], "-columns:")[0]);
        var tempDir = GetParameters(args[currentArgsPos++], "-tempDir:")[0];

        var fontName = string.Empty;
        var pos = currentArgsPos++;
        if (pos < args.Length) {
            fontName = GetParameters(args[pos], "-fontName:")[0];
        }

        if (string.IsNullOrWhiteSpace(fontName)) {
            fontName = "Helvetica";
        }

        // PDFsharp 6 lets the encoding be set only before the first font is made, and finds
        // system fonts by itself only under Windows.
        GlobalFontSettings.DefaultFontEncoding = PdfFontEncoding.Unicode;
        GlobalFontSettings.FallbackFontResolver ??= new SystemFontResolver();

        try {
            // ReSharper disable once ObjectCreationAsStatement
            new XFont(fontName, 8);
        } catch (Exception ex) {
            fontName = "Segoe UI Symbol";
            Console.WriteLine(ex);
        }        

        string[] lines = File.ReadAllLines(filesInfo, new UTF8Encoding());
        var files = new string[lines.Length];
        var filesText = new string[lines.Length];
        for (var f = 0; f < lines.Length; f++) {
            // Splits each line into a file name and a caption. Lines with fewer than two parts
            // leave null entries, which DrawPage skips, and any parts after the second are
            // ignored.
            var str = lines[f].Split(new[]{ "::" }, StringSplitOptions.RemoveEmptyEntries);
            if (str.Length <= 1) {
                continue;
            }

            files[f] = str[0];
            filesText[f] = str[1];
        }

        Document = new PdfDocument();
        Document.Info.Title = title;
        Document.Info.Author = Environment.UserName;
        Document.Info.Subject = "PDF file is generated using Project Manager (studio-site.example)";
        string[] keywords = { "Prinotix", title };
        Document.Info.Keywords = string.Join(", ", keywords);

        var images = new Images(columns);
        images.DrawPage(Document, tempDir, files, filesText, title, bottomText, fontName);

        try {
            Document.Save(outFileName);
            // A save failure skips opening the file and shows only the message.
            Helpers.OpenFile(outFileName);
        }
        catch (Exception ex) {
            MessageBox.Show(ex.Message, Resources.Common_Error);
        }


        try {
            // Runs after saving whatever the result, removing the thumbnail directory recursively.
            // Any deletion error is swallowed.
            if (!string.IsNullOrWhiteSpace(tempDir)) {
                Directory.Delete(tempDir, true);
            }
        }
        catch (Exception) {
// ignored
        }
    }

    /// <summary>
    /// Removes the prefix wherever it occurs, trims trailing whitespace and splits on "::". For
    /// example, "-columns:4" yields ["4"].
    /// </summary>
    private static string[] GetParameters(string input, string name) {
        input = input.Replace(name, string.Empty);
        return parametersRegex.Split(input.TrimEnd());
    }
    #endregion Methods
}
