using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Prinotix.Drawing;
using Prinotix.Manager.ColorProvider.Models.Enums;
using Column = ColorProvider.Models.Enums.Column;

namespace Prinotix.Manager.ColorProvider;

/// <summary>
/// The node icons of the colour database: icon fonts (NodeIconFonts rows with font data, their
/// glyphs listed in NodeIconData by character code) and SVG icons (NodeIconData rows holding SVG
/// text, grouped under a NodeIconFonts row without font data). Images are drawn in the loader's
/// colour.
/// </summary>
public class IconsLoader : IDisposable
{
    public enum IconType
    {
        Font,
        SVG
    }

    public class FontData
    {
        public long ID { get; set; }
        public string Name { get; set; }
        public IconType Type { get; set; }

        /// <summary>The family loaded from the font data; null until loaded or when it cannot be.</summary>
        public FontFamily FontFamily { get; set; }
    }

    public class IconData
    {
        public long ID { get; set; }
        public long FontID { get; set; }
        public int CharCode { get; set; }

        /// <summary>The SVG text of an SVG icon; null for a font glyph.</summary>
        public string Data { get; set; }

        public string Name { get; set; }
    }

    private readonly Color _color;
    private readonly ColorProvider _provider;
    private readonly List<(PrivateFontCollection Collection, IntPtr Memory)> _loadedFonts = new();
    private FontData[] _fonts;

    public IconsLoader(Color color, ColorProvider provider)
    {
        _color = color;
        _provider = provider;
    }

    /// <summary>
    /// The characters of a font file as icons for <see cref="ColorProvider.StoreFontToDatabase"/>:
    /// each code point that the font maps to a glyph, named by the glyph's name where the font has
    /// one (else null). A control or space character is left out when its glyph draws nothing.
    /// Empty when the bytes are no font.
    /// </summary>
    public static List<IconData> ReadFontIcons(byte[] fontData)
    {
        var icons = new List<IconData>();
        Typography.OpenFont.Typeface typeface;
        try
        {
            using (var stream = new MemoryStream(fontData ?? new byte[0]))
            {
                typeface = new Typography.OpenFont.OpenFontReader().Read(stream, 0, Typography.OpenFont.ReadFlags.Full);
            }
        }
        catch (Exception exception)
        {
            Proxy.Logging.Instance.Warn($"No font: {exception.Message}");
            return icons;
        }
        if (typeface == null) return icons;

        var names = new Dictionary<ushort, string>();
        foreach (var map in typeface.GetGlyphNameIter()) names[map.glyphIndex] = map.glyphName;

        var codePoints = new List<uint>();
        typeface.CollectUnicode(codePoints);
        foreach (var codePoint in codePoints.Distinct().OrderBy(code => code))
        {
            // Glyph 0 is .notdef, the font's mark for a character it does not have.
            var glyphIndex = typeface.GetGlyphIndex((int)codePoint);
            if (glyphIndex == 0) continue;

            var bounds = typeface.GetGlyph(glyphIndex).Bounds;
            var blank = codePoint < 0x10000 && (char.IsControl((char)codePoint) || char.IsWhiteSpace((char)codePoint));
            if (blank && bounds.XMax <= bounds.XMin) continue;

            names.TryGetValue(glyphIndex, out var name);
            icons.Add(new IconData { CharCode = (int)codePoint, Name = name });
        }
        return icons;
    }

    /// <summary>
    /// The fonts of the database with their families loaded; read again when reload is set.
    /// </summary>
    public FontData[] GetFonts(bool reload)
    {
        if (_fonts != null && !reload) return _fonts;

        var fonts = new List<FontData>();
        using (var table = _provider.Connector.GetTable(
                   $"SELECT {Column.ID}, {Column.Name}, {Column.font_data} FROM {Tables.NodeIconFonts}"))
        {
            foreach (DataRow row in table?.Rows.Cast<DataRow>() ?? Enumerable.Empty<DataRow>())
            {
                var font = new FontData
                {
                    ID = Convert.ToInt64(row[nameof(Column.ID)]),
                    Name = row[nameof(Column.Name)] as string,
                    Type = row[nameof(Column.font_data)] is byte[] data && data.Length > 0 ? IconType.Font : IconType.SVG
                };
                if (font.Type == IconType.Font) LoadFamily(font, (byte[])row[nameof(Column.font_data)]);
                fonts.Add(font);
            }
        }

        _fonts = fonts.ToArray();
        return _fonts;
    }

    /// <summary>Loads the font's family from its font data in the database.</summary>
    public void SetFontFamily(FontData font)
    {
        if (font == null || font.Type == IconType.SVG) return;

        var parameter = _provider.Connector.GetDbParameter($"@{Column.ID}", font.ID);
        using (var table = _provider.Connector.GetTable(
                   $"SELECT {Column.font_data} FROM {Tables.NodeIconFonts} WHERE {Column.ID} = @{Column.ID}", parameter))
        {
            if (table?.Rows.Count > 0 && table.Rows[0][0] is byte[] data && data.Length > 0) LoadFamily(font, data);
        }
    }

    /// <summary>
    /// The icons of the given ids drawn size by size pixels, keyed by the id's decimal text; ids
    /// that are not in the database are left out.
    /// </summary>
    public Dictionary<string, Image> GetImages(long[] ids, int size)
    {
        var images = new Dictionary<string, Image>();
        if (ids == null || ids.Length == 0) return images;

        foreach (var icon in ReadIcons(ids))
        {
            var image = Render(icon, size, 0);
            if (image != null) images[icon.ID.ToString()] = image;
        }
        return images;
    }

    /// <summary>The icon drawn on a white square with the given margin, as an image model reads it.</summary>
    public Bitmap RenderForEmbedding(IconData icon, int size, int padding)
    {
        var bitmap = new Bitmap(size, size);
        using (var graphics = Graphics.FromImage(bitmap))
        using (var image = Render(icon, size, padding))
        {
            graphics.Clear(Color.White);
            if (image != null) graphics.DrawImage(image, 0, 0, size, size);
        }
        return bitmap;
    }

    public void Dispose()
    {
        foreach (var (collection, memory) in _loadedFonts)
        {
            collection.Dispose();
            Marshal.FreeCoTaskMem(memory);
        }
        _loadedFonts.Clear();
        _fonts = null;
    }

    private IEnumerable<IconData> ReadIcons(long[] ids)
    {
        var query = $"SELECT {Column.ID}, {Column.font_id}, {Column.data_char}, {Column.data_svg}, {Column.Name} " +
                    $"FROM {Tables.NodeIconData} WHERE {Column.ID} IN ({string.Join(",", ids)})";
        using (var table = _provider.Connector.GetTable(query))
        {
            foreach (DataRow row in table?.Rows.Cast<DataRow>() ?? Enumerable.Empty<DataRow>())
            {
                yield return new IconData
                {
                    ID = Convert.ToInt64(row[nameof(Column.ID)]),
                    FontID = Convert.ToInt64(row[nameof(Column.font_id)]),
                    CharCode = row.IsNull(nameof(Column.data_char)) ? 0 : Convert.ToInt32(row[nameof(Column.data_char)]),
                    // SQLite declares data_svg a BLOB, so its text comes back as bytes there.
                    Data = row[nameof(Column.data_svg)] is byte[] svg ? Encoding.UTF8.GetString(svg) : row[nameof(Column.data_svg)] as string,
                    Name = row[nameof(Column.Name)] as string
                };
            }
        }
    }

    private Image Render(IconData icon, int size, int padding)
    {
        var inner = Math.Max(1, size - 2 * padding);
        if (!string.IsNullOrEmpty(icon.Data))
        {
            var svg = SvgRender.GetImage(Encoding.UTF8.GetBytes(icon.Data), inner, inner, true, false, _color, 1f);
            return padding == 0 ? svg : Pad(svg, size, padding);
        }

        var family = GetFonts(false).FirstOrDefault(font => font.ID == icon.FontID)?.FontFamily;
        if (family == null) return null;

        var bitmap = new Bitmap(size, size);
        using (var graphics = Graphics.FromImage(bitmap))
        using (var font = new Font(family, inner, GraphicsUnit.Pixel))
        using (var brush = new SolidBrush(_color))
        using (var format = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
        {
            graphics.SmoothingMode = SmoothingMode.AntiAlias;
            graphics.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;
            graphics.DrawString(char.ConvertFromUtf32(icon.CharCode), font, brush, new RectangleF(0, 0, size, size), format);
        }
        return bitmap;
    }

    private static Image Pad(Image image, int size, int padding)
    {
        var bitmap = new Bitmap(size, size);
        using (var graphics = Graphics.FromImage(bitmap))
        using (image)
        {
            graphics.DrawImage(image, padding, padding, size - 2 * padding, size - 2 * padding);
        }
        return bitmap;
    }

    private void LoadFamily(FontData font, byte[] data)
    {
        // GDI+ reads the font from this memory for as long as the collection lives, so both are
        // kept until Dispose.
        var memory = Marshal.AllocCoTaskMem(data.Length);
        Marshal.Copy(data, 0, memory, data.Length);
        var collection = new PrivateFontCollection();
        try
        {
            collection.AddMemoryFont(memory, data.Length);
        }
        catch (Exception exception) when (exception is ArgumentException || exception is ExternalException)
        {
            Proxy.Logging.Instance.Warn($"Icon font {font.Name} cannot be loaded: {exception.Message}");
        }
        _loadedFonts.Add((collection, memory));
        font.FontFamily = collection.Families.FirstOrDefault();
    }
}
