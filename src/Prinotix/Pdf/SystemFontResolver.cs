namespace Prinotix.Pdf;

using System;
using System.IO;
using System.Linq;

using PdfSharp.Fonts;

/// <summary>
/// PDFsharp 6 finds fonts by itself only under Windows. Elsewhere this resolver, set as the
/// fallback, looks the family up among the system's TrueType files (by file name) and takes the
/// first sans font when the family is not there.
/// </summary>
internal sealed class SystemFontResolver : IFontResolver {
    private static readonly string[] FontDirs = { "/usr/share/fonts", "/usr/local/share/fonts", Environment.GetFolderPath(Environment.SpecialFolder.Fonts) };

    private static readonly string[] Files = FontDirs.Where(d => !string.IsNullOrEmpty(d) && Directory.Exists(d))
        .SelectMany(d => Directory.GetFiles(d, "*.ttf", SearchOption.AllDirectories)).ToArray();

    public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic) {
        var family = familyName.Replace(" ", string.Empty);
        var candidates = Files.Where(f => Path.GetFileNameWithoutExtension(f).StartsWith(family, StringComparison.OrdinalIgnoreCase)).ToArray();
        if (candidates.Length == 0) {
            candidates = Files.Where(f => Path.GetFileNameWithoutExtension(f).StartsWith("DejaVuSans-", StringComparison.OrdinalIgnoreCase)
                                          || Path.GetFileNameWithoutExtension(f).Equals("DejaVuSans", StringComparison.OrdinalIgnoreCase)).ToArray();
        }
        if (candidates.Length == 0) {
            candidates = Files;
        }
        if (candidates.Length == 0) {
            return null;
        }

        string Pick(bool bold, bool italic) => candidates.FirstOrDefault(f => {
            var name = Path.GetFileNameWithoutExtension(f).ToLowerInvariant();
            var fBold = name.Contains("bold");
            var fItalic = name.Contains("italic") || name.Contains("oblique");
            return fBold == bold && fItalic == italic && !name.Contains("light") && !name.Contains("condensed");
        });

        var file = Pick(isBold, isItalic);
        if (file != null) {
            return new FontResolverInfo(file);
        }
        file = Pick(false, false) ?? candidates[0];
        return new FontResolverInfo(file, isBold, isItalic);
    }

    public byte[] GetFont(string faceName) => File.ReadAllBytes(faceName);
}
