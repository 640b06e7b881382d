using System;
using System.Collections.Generic;
using System.Linq;
using Prinotix.AssetData;
using Prinotix.Classes.Extensions;

namespace Prinotix.Manager.Forms
{
    /// <summary>
    /// A piece of a name cut by NameSegmenter: a phrase (its words joined by spaces, to be
    /// translated) or fixed text kept verbatim. Original is the phrase as it stood in the name;
    /// JoinSeparator joins the renamed words back in the source's style.
    /// </summary>
    public sealed class NameSegment
    {
        public NameSegment(bool isPhrase, string text, string original, char joinSeparator)
        {
            IsPhrase = isPhrase;
            Text = text;
            Original = original;
            JoinSeparator = joinSeparator;
        }

        public bool IsPhrase { get; }

        public string Text { get; }

        public string Original { get; }

        public char JoinSeparator { get; }
    }

    /// <summary>A name as its segments, in order.</summary>
    public sealed class NameParts
    {
        public NameParts(IReadOnlyList<NameSegment> segments)
        {
            Segments = segments ?? Array.Empty<NameSegment>();
        }

        public IReadOnlyList<NameSegment> Segments { get; }

        /// <summary>The phrase texts, as the translation is asked for them.</summary>
        public IEnumerable<string> Phrases => Segments.Where(s => s.IsPhrase).Select(s => s.Text);

        /// <summary>
        /// The name again, each phrase replaced by what translate gives for its text (a null or
        /// blank answer keeps the original phrase); the words of a phrase are joined by its
        /// separator.
        /// </summary>
        public string Rebuild(Func<string, string> translate)
        {
            var parts = Segments.Select(segment =>
            {
                if (!segment.IsPhrase) return segment.Text;
                var translated = translate?.Invoke(segment.Text);
                if (string.IsNullOrWhiteSpace(translated)) return segment.Original;
                var words = translated.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                return string.Join(segment.JoinSeparator.ToString(), words);
            });
            return string.Concat(parts);
        }
    }

    /// <summary>What a rename by meaning (translation, AI names) keeps untouched in a name.</summary>
    public sealed class NameProtectionOptions
    {
        public bool ProtectNumbers { get; set; } = true;

        public bool ProtectRenderers { get; set; } = true;

        public bool SplitCamelCase { get; set; } = true;

        /// <summary>Renderer name → the text the names use for it (RendererFormatMap).</summary>
        public IReadOnlyDictionary<string, string> RendererFormats { get; set; } = RendererFormatMap.Create();
    }

    /// <summary>
    /// The renderer tags a model name may carry (the renderers' display names) and, per renderer,
    /// the text the user writes it as in names (e.g. V-Ray as "vray"); kept in the settings as
    /// "renderer=format" lines.
    /// </summary>
    public static class RendererFormatMap
    {
        public static IReadOnlyList<string> Renderers { get; } =
            Enum.GetValues(typeof(RenderNames)).Cast<RenderNames>().Select(r => r.GetDescription()).Distinct().ToList();

        /// <summary>Every renderer, with no format of its own.</summary>
        public static Dictionary<string, string> Create()
        {
            return Renderers.ToDictionary(r => r, r => string.Empty, StringComparer.OrdinalIgnoreCase);
        }

        public static Dictionary<string, string> Parse(string text)
        {
            var map = Create();
            foreach (var line in (text ?? string.Empty).Split(new[] { '\r', '\n', ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var at = line.IndexOf('=');
                if (at <= 0) continue;
                map[line.Substring(0, at).Trim()] = line.Substring(at + 1).Trim();
            }
            return map;
        }

        public static string Serialize(IReadOnlyDictionary<string, string> formats)
        {
            return string.Join(Environment.NewLine, (formats ?? Create())
                .Where(pair => !string.IsNullOrWhiteSpace(pair.Value))
                .Select(pair => pair.Key + "=" + pair.Value.Trim()));
        }

        /// <summary>The renderer's own format, or null when it has none.</summary>
        public static string GetFormat(IReadOnlyDictionary<string, string> formats, string renderer)
        {
            if (formats == null || renderer == null) return null;
            return formats.TryGetValue(renderer, out var format) && !string.IsNullOrWhiteSpace(format) ? format : null;
        }
    }
}
