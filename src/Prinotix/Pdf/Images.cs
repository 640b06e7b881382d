/*
 * Lays out image thumbnails as a captioned grid across as many PDF pages as needed. DrawPage is
 * the only entry point: it draws the first page's title, rule and footer, works out how many rows
 * fit, and then places each listed file. A new page with its own rule, footer and bookmark is
 * started whenever the per-page limit is reached. BeginBox gives each slot its cell and caption,
 * and ScaleImage fits the image inside that cell. Bookmarks and page numbers come from the static
 * Program.Document, so that document must be the one being drawn into.
 */
namespace Prinotix.Pdf;

using System;
using System.Globalization;
using System.IO;
using System.Linq;

using PdfSharp.Drawing;
using PdfSharp.Pdf.Annotations;

/// <summary>
/// Holds one grid layout; the column count is fixed per instance, while the font is set on each
/// DrawPage call.
/// </summary>
public class Images {
    #region Constructors (1)

    public Images(int columns) {
        _columns = columns;
        // The light grey fill is drawn behind each thumbnail as a 2-point frame.
        backBrush = new XSolidBrush(XColor.FromArgb(235, 235, 235));
    }

    #endregion Constructors

    #region Methods (14)

    /// <summary>
    /// files and filesText are read by the same index. Null or empty file names are skipped without
    /// using a grid slot.
    /// </summary>
    public void DrawPage(PdfSharp.Pdf.PdfDocument document, string thumbsDir, string[] files, string[] filesText, string title, string bottomText, string fontName) {
        _fontDefault = fontName;
        titleFont = new XFont(_fontDefault, 8, XFontStyleEx.Regular);
        var page = document.AddPage();

        // ReSharper disable once ConvertToUsingDeclaration
        var gfx = XGraphics.FromPdfPage(page);

        // Only the first page gets the large title, and DrawTitle skips it when the title is
        // blank.
        DrawTitle(gfx, title);
        DrawLine(gfx);
        // A clickable link is added only when the footer text mentions the fixed site; otherwise
        // an empty url suppresses the annotation.
        var url = bottomText.Contains("studio-site.example") ? "https://studio-site.example" : string.Empty;
        DrawBottom(gfx, bottomText, url, OFFSET);
        // Shifts all later drawing down by 40 points so the grid starts below the header area.
        gfx.TranslateTransform(0, OFFSET_Y + 10);
        AddOutlines(title, page);

        var size = GetImgWidth(gfx, _columns);
        // After the translate, Transform.OffsetY is 40, so the usable height is the page height
        // minus 80. For a 842-point page with 136.25-point cells, (842-80)/(136.25+30) is 4.58,
        // which floors to 4 rows.
        var rowsOnPage = Math.Floor((gfx.PageSize.Height - (gfx.Transform.OffsetY + OFFSET_Y + 10)) / (size + OFFSET_Y));
        _maxImagesOnPage = (int)rowsOnPage * _columns;
        // Starts at -1 so the first drawn file gets slot 0.
        var currentOnPage = -1;
        for (var i = 0; i < files.Length; i++) {
            if (string.IsNullOrEmpty(files[i])) {
                continue;
            }

            var file = Path.Combine(thumbsDir, files[i]);
            var fileText = filesText[i];
            currentOnPage++;
            // Once the slot reaches the limit it wraps to 0 on a fresh page, which repeats the
            // rule, footer, translate and bookmark but not the title.
            if (currentOnPage >= _maxImagesOnPage) {
                currentOnPage = 0;
                page = document.AddPage();
                gfx = XGraphics.FromPdfPage(page);
                DrawLine(gfx);
                DrawBottom(gfx, bottomText, url);
                gfx.TranslateTransform(0, OFFSET_Y + 10);
                AddOutlines(title, page);
            }

            DrawImage(file, fileText, gfx, currentOnPage);
        }
    }

    private void AddOutlines(string title, PdfSharp.Pdf.PdfPage page) {
        // PageCount at this moment equals the number of the page just added, so each bookmark
        // carries its own page number.
        Program.Document.Outlines.Add($"{title} (page {page.Owner.PageCount})", page, true);
    }

    private void DrawLine(XGraphics gfx) {
        const int posY = 40;
        // ReSharper disable once PossibleLossOfFraction
        var width = gfx.PageSize.Width / OFFSET;

        var (x1, y1) = ((gfx.PageSize.Width - width) / 2, posY);
        var (x2, y2) = (x1 + width, posY);

        var pen = new XPen(XColors.DarkGray, 1.5);
        gfx.DrawLine(pen, x1, y1, x2, y2);
    }

    /// <summary>
    /// Scales uniformly to fit inside rect and centres the result. For example, a 200×100 pixel
    /// image in a 136×136 cell gives min(0.68, 1.36) = 0.68, so it is drawn at 136×68 with a
    /// 34-point vertical offset.
    /// </summary>
    private static XRect ScaleImage(XImage image, XRect rect) {
        var scaleX = rect.Width / image.PixelWidth;
        var scaleY = rect.Height / image.PixelHeight;
        var scale = Math.Min(scaleX, scaleY);

        var w = image.PixelWidth * scale;
        var h = image.PixelHeight * scale;

        var offsetX = (rect.Width - w) / 2;
        var offsetY = (rect.Height - h) / 2;

        return new XRect(rect.X + offsetX, rect.Y + offsetY, w, h);
    }

    /// <summary>
    /// Any failure to open or decode the file is printed and the slot is left empty. The slot
    /// number has already been used, so it remains a gap. The caption is drawn only after the image
    /// loads.
    /// </summary>
    private void DrawImage(string file, string fileText, XGraphics gfx, int number) {
        try {
            using var stream = File.OpenRead(file);
            using var img = XImage.FromStream(stream);

            var rect = BeginBox(gfx, number, fileText);
            var r = new XRect(rect.Location, rect.Size);
            r.Inflate(2.0, 2.0);
            gfx.DrawRectangle(backBrush, r);
            gfx.DrawImage(img, ScaleImage(img, rect));
        } catch (Exception ex) {
            Console.WriteLine(ex);
        }
    }

    /// <summary>
    /// Splits the page width into equal square cells with an OFFSET gap on both sides and between
    /// cells. For 595 points and 4 columns this gives (595-50)/4 = 136.25.
    /// </summary>
    private static double GetImgWidth(XGraphics gfx, int columns) {
        // ReSharper disable once PossibleLossOfFraction
        return (gfx.PageSize.Width - (OFFSET * (columns + 1))) / columns;
    }

    private XRect BeginBox(XGraphics gfx, int number, string? title) {
        var imgWidth = GetImgWidth(gfx, _columns);
        // The column is number % _columns and the row is number / _columns. With 4 columns, slot 5
        // sits in column 1 and row 1, at x = 10 + 146.25 = 156.25 and y = 20 + 166.25 = 186.25.
        var posX = OFFSET + ((imgWidth + OFFSET) * (number % _columns));

        var rect = new XRect(posX, OFFSET, imgWidth, imgWidth) {
            Y = (2 * OFFSET) + Convert.ToInt32(number / _columns) * (imgWidth + OFFSET_Y)
        };

        // The caption sits just below the cell, inset by 1.25 points on each side, and is cut to
        // fit that width.
        var titleRect = new XRect(posX, imgWidth + rect.Y + (titleFont.Height / 2), rect.Width, imgWidth);
        titleRect.Inflate(-1.25, 0);
        title = Truncate(gfx, titleFont, title, (int)titleRect.Width);
        gfx.DrawString(title, titleFont, XBrushes.Black, titleRect, XStringFormats.TopCenter);

        return rect;
    }

    private static string Truncate(XGraphics gfx, XFont font, string text, int length, string ellipsis = "...") {
        // A null or blank caption becomes empty text.
        if (string.IsNullOrWhiteSpace(text)) {
            return string.Empty;
        }

        var size =  gfx.MeasureString(text, font, XStringFormats.TopCenter);
        // Each pass drops four characters and appends "...", so the text gets one character
        // shorter per pass. For example, "Holiday" becomes "Hol..." and then "Ho...". Text of four
        // characters or fewer is returned as is, even if it is still too wide.
        while (size.Width > length) {
            if (text.Length <= ellipsis.Length + 1) {
                return text;
            }

            text = text.Substring(0, text.Length - (ellipsis.Length + 1)) + ellipsis;
            size =  gfx.MeasureString(text, font, XStringFormats.TopCenter);
        }

        return text;
    }

    private void DrawTitle(XGraphics gfx, string title, double fontSize = 16) {
        if (string.IsNullOrWhiteSpace(title)) {
            return;
        }
        var rect = new XRect(new XPoint(), gfx.PageSize);
        rect.Inflate(-10, -15);
        var font = new XFont(_fontDefault, fontSize, XFontStyleEx.Regular);
        gfx.DrawString(title, font, XBrushes.Black, rect, XStringFormats.TopCenter);
    }

    private void DrawBottom(XGraphics gfx, string text, string url, double fontSize = 10) {
        var rect = new XRect(new XPoint(), gfx.PageSize);
        rect.Inflate(-10, -15);
        rect.Offset(0, -5);
        var font = new XFont(_fontDefault, fontSize, XFontStyleEx.Italic);
        var format = new XStringFormat {
            Alignment = XStringAlignment.Center,
            LineAlignment = XLineAlignment.Far
        };
        if (!string.IsNullOrWhiteSpace(text)) {
            gfx.DrawString(text, font, XBrushes.DarkGray, rect, format);
            if (!string.IsNullOrWhiteSpace(url)) {
                var size = gfx.MeasureString(text, font);
                size.Height *= 1.5d;
                // Builds the link rectangle with the measured text width, centred horizontally,
                // and 1.5 times the text height.
                var link = PdfLinkAnnotation.CreateWebLink(new PdfSharp.Pdf.PdfRectangle(new XPoint((gfx.PdfPage.Width.Point - size.Width) / 2, font.Height * 2), size), url);
                gfx.PdfPage.Annotations.Add(link);
            }
        }

        // The page number is drawn 15 points lower than the footer text, and is Document's current
        // page count, which is this page's number.
        rect.Offset(0, 15);
        font = new XFont(_fontDefault, 9);
        format.Alignment = XStringAlignment.Center;

        gfx.DrawString(Program.Document.PageCount.ToString(CultureInfo.InvariantCulture), font, XBrushes.Black, rect, format);
    }

    #endregion Methods

    #region Fields (7)

    private const double OFFSET = 10;
    private const double OFFSET_Y = 30;
    private readonly int _columns;
    private readonly XSolidBrush backBrush;
    private string _fontDefault;
    private XFont titleFont;
    private int _maxImagesOnPage;

    #endregion Fields
}
