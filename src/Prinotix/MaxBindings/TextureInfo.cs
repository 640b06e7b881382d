/*
 * Describes one texture map in the scene. It looks up the registered texture plugin by localized
 * name, clones it onto the map's handle, and records the bitmap size, the owning material handle
 * and a PBR flag. One constructor takes the size from the caller; the other reads it from the map
 * through MAXScript. When no plugin matches, Texture stays null and the pass-through properties
 * return false or zero.
 */
using Prinotix.MaxBindings.Plugin;

namespace Prinotix.MaxBindings
{
    public sealed class TextureInfo
    {
        public TextureBase Texture { get; }

        public TextureInfo(ulong textureMapHandle, string localizedName, float bitmapWidth, float bitmapHeight,
                           ulong parentMatHandle = 0, bool pbrTexturemap = false)
        {
            var texture = PluginManager.GetTexture(localizedName);

            if (texture != null)
            {
                Texture = texture.Clone(textureMapHandle);
            }

            BitmapWidth = bitmapWidth;
            BitmapHeight = bitmapHeight;
            ParentMatHandle = parentMatHandle;
            PbrTexturemap = pbrTexturemap;
        }

        public TextureInfo(ulong textureMapHandle, string localizedName, ulong parentMatHandle = 0, bool pbrTexturemap = false)
        {
            var texture = PluginManager.GetTexture(localizedName);

            if (texture != null)
            {
                Texture = texture.Clone(textureMapHandle);
                // The clone must be a Texture, or this cast throws.
                var tex = (Texture) Texture;
                // Real-world maps report their physical size, with a fallback of 100; other maps
                // report U and V tiling, with a fallback of 1. The two cases are in different
                // units, and both values stay 0 when no plugin matched.
                if (tex.RealWorldScale)
                {
                    BitmapWidth = tex.GetBitmapValue(tex.TextureProp.RealWorldWidth, 100f);
                    BitmapHeight = tex.GetBitmapValue(tex.TextureProp.RealWorldHeight, 100f);
                }
                else
                {
                    BitmapWidth = tex.GetBitmapValue(tex.TextureProp.U_Tiling, 1f);
                    BitmapHeight = tex.GetBitmapValue(tex.TextureProp.V_Tiling, 1f);
                }
            }

            ParentMatHandle = parentMatHandle;
            PbrTexturemap = pbrTexturemap;
        }

        public bool RealWorldScale
        {
            get { return Texture != null && Texture.RealWorldScale; }
            set
            {
                if (Texture != null)
                {
                    Texture.RealWorldScale = value;
                }
            }
        }

        public float Width
        {
            get { return Texture?.Width ?? 0f; }
            set
            {
                if (Texture != null)
                    Texture.Width = value;
            }
        }

        public float Height
        {
            get { return Texture?.Height ?? 0f; }
            set
            {
                if (Texture != null)
                    Texture.Height = value;
            }
        }

        public float BitmapWidth { get; }
        public float BitmapHeight { get; }

        public ulong ParentMatHandle { get; }

        public bool PbrTexturemap { get; }
        /// <summary>
        /// Height over width for real-world maps, width over height otherwise; e.g. 200 by 100
        /// gives 0.5 with real-world scale and 2 without, and a zero or negative side gives 0.
        /// </summary>
        public float BitmapAspectRatio
        {
            get
            {
                var bitmapWidth = BitmapWidth;
                var bitmapHeight = BitmapHeight;

                if (bitmapWidth > 0 && bitmapHeight > 0)
                {
                    if (RealWorldScale)
                    {
                        return bitmapHeight / bitmapWidth;
                    }
                
                    return bitmapWidth / bitmapHeight;
                }

                return 0f;
            }
        }

        /// <summary>
        /// 0 when no plugin matched, since Texture is then null.
        /// </summary>
        public ulong BitmapTextureHandle => Texture?.AnimHandle ?? 0;
    }
}
