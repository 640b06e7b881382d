using System.Collections.Generic;
using System.Drawing;
using Prinotix.Drawing;
using Prinotix.Forms.VisualStyles;
using Prinotix.Manager.ColorProvider;

namespace Prinotix.Manager.Commands
{
    /// <summary>
    /// Provides tinted menu icons, cached by (icon id, ARGB color, size).
    /// Call <see cref="Initialize"/> once after the color provider is ready.
    /// </summary>
    public static class MenuIconCache
    {
        /// <summary>
        /// The key includes ARGB and size, so each tint and size pair is loaded and recoloured once
        /// and then shared.
        /// </summary>
        private static readonly Dictionary<(long id, int argb, int size), Image> _cache = new Dictionary<(long id, int argb, int size), Image>();
        /// <summary>
        /// This stays null until Initialize runs. Until then GetImage returns null and caches
        /// nothing.
        /// </summary>
        private static ColorProvider.ColorProvider _colorProvider;

        /// <summary>Neutral grey tone used for most icons, adapts to the active color theme.</summary>
        public static Color NeutralColor => ColorTheme.UseDarkTheme
            ? Color.FromArgb(200, 200, 200)
            : Color.FromArgb(66, 66, 66);

        /// <summary>Blue accent tone for constructive actions (add, etc.).</summary>
        public static Color AccentColor { get; } = Color.FromArgb(66, 165, 245);

        /// <summary>Red tone for destructive actions (remove, delete, etc.).</summary>
        public static Color DangerColor { get; } = Color.FromArgb(239, 83, 80);

        /// <summary>Call once with the initialized <see cref="ColorProvider.ColorProvider"/> to wire up the icon loader.</summary>
        public static void Initialize(ColorProvider.ColorProvider colorProvider) { _colorProvider = colorProvider; }

        /// <summary>
        /// Returns the tinted icon for <paramref name="iconId"/> at the given <paramref name="color"/>,
        /// or <c>null</c> if the provider is not ready or the icon ID is unknown.
        /// </summary>
        public static Image GetImage(long iconId, Color color, int size = 16)
        {
            // A miss or a null result is not cached, so unknown ids are requested from the loader
            // again on every call.
            var key = (iconId, color.ToArgb(), size);
            if (_cache.TryGetValue(key, out var cached))
            {
                return cached;
            }

            var images = _colorProvider?.IconsLoader?.GetImages(new[] { iconId }, size);
            // The loader's result is keyed by the id's decimal string, not by the numeric id.
            if (images == null || !images.TryGetValue(iconId.ToString(), out var icon) || icon == null)
            {
                return null;
            }

            // Cached images are shared across callers, so a caller must not dispose a returned
            // image.
            var tinted = ImageUtils.ChangeColor(icon, color, true);
            _cache[key] = tinted;
            return tinted;
        }

        /// <summary>Releases disposable resources held by the icon loader.</summary>
        public static void Dispose() { _colorProvider?.IconsLoader?.Dispose(); }
    }
}
