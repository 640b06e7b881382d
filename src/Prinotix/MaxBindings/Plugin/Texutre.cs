/*
 * Keeps a texture's display settings and reads or writes its size through the strings in
 * TextureProp, which it passes to GetBitmapValue and SetBitmapValue. Width and Height use the
 * real-world size entries when RealWorldScale is on and the tiling entries when it is off. Each
 * write raises OnNotFoundTexture when SetBitmapValue returns true, and OnTextureChanged otherwise.
 * Clone builds a separate texture with the same settings under a new handle.
 */
using System;
using System.Xml.Serialization;

namespace Prinotix.MaxBindings.Plugin
{
    /// <summary>
    /// テクスチャ
    /// </summary>
    [Serializable]
    public class Texture : TextureBase
    {
        public Texture(ulong handle) : base(handle)
        {
        }

        /// <summary>
        /// Create Default
        /// </summary>
        public Texture() : base(0)
        {
        }

        /// <summary>
        /// テクスチャのクラス名
        /// </summary>
        public override string ClassName { get; set; }
        /// <summary>
        /// テクスチャの表示名。
        /// </summary>
        public override string DisplayName { get; set; }

        /// <summary>
        /// テクスチャクローン
        /// </summary>
        /// <param name="handle"></param>
        /// <returns></returns>
        public override TextureBase Clone(ulong handle)
        {
            // IsRealWorldSupport is listed before RealWorldScale because the RealWorldScale setter
            // ignores its value while support is off.
            var texture = new Texture
            {
                ClassName = ClassName,
                DisplayName = DisplayName,
                RenderFlags = RenderFlags,
                IsRealWorldSupport = IsRealWorldSupport,
                RealWorldScale = RealWorldScale,
                LocalizedName = LocalizedName,
                DefaultFileNameProperty = DefaultFileNameProperty,
                TextureFileNameType = TextureFileNameType
            };
            // TextureProp is a struct, so a new value holding the same five strings is built and
            // then assigned as a whole.
            var prop = new TextureProp
            {
                RealWorldScale = TextureProp.RealWorldScale,
                RealWorldWidth = TextureProp.RealWorldWidth,
                RealWorldHeight = TextureProp.RealWorldHeight,
                U_Tiling = TextureProp.U_Tiling,
                V_Tiling = TextureProp.V_Tiling
            };
            texture.TextureProp = prop;
            // Only the handle differs from the source; flags and names are copied as they are.
            texture.AnimHandle = handle;
            return texture;

        }


        /// <summary>
        /// レンダーフラグ
        /// </summary>
        public override RenderFlags RenderFlags { get; set; }

        /// <summary>
        /// RealWorldMapSize
        /// </summary>
        [XmlIgnore]
        public override bool RealWorldScale
        {
            get
            {
                // Without real-world support the scale always reads as off, so Width and Height
                // fall back to the tiling entries.
                if (!IsRealWorldSupport)
                {
                    return false;
                }
                return GetBitmapValue(TextureProp.RealWorldScale, false);
            }
            set
            {
                if (!IsRealWorldSupport)
                {
                    return;
                }
                // A true result from SetBitmapValue raises OnNotFoundTexture, and false raises
                // OnTextureChanged; Width and Height follow the same rule.
                if (SetBitmapValue(TextureProp.RealWorldScale, value))
                {
                    OnNotFoundTexture();
                }
                else
                {
                    OnTextureChanged();
                }
            }
        }

        /// <summary>
        /// IsRealWorldSupport
        /// </summary>
        public override bool IsRealWorldSupport { get; set; }

        /// <summary>
        /// テクスチャープロパティ
        /// </summary>
        public TextureProp TextureProp { get; set; }

        /// <summary>
        /// 幅
        /// </summary>
        [XmlIgnore]
        public override float Width
        {
            get
            {
                // Example: with RealWorldScale on, Width reads RealWorldWidth, and otherwise it
                // reads U_Tiling; 0 is the default passed in.
                if (RealWorldScale)
                {
                    return GetBitmapValue(TextureProp.RealWorldWidth, 0f);
                }
                return GetBitmapValue(TextureProp.U_Tiling, 0f);
            }
            set
            {
                // The current RealWorldScale picks which entry receives the value, so switching
                // the scale mode before writing changes which setting is updated.
                var setResult = RealWorldScale ? SetBitmapValue(TextureProp.RealWorldWidth, value) : SetBitmapValue(TextureProp.U_Tiling, value);
                if (setResult)
                {
                    OnNotFoundTexture();
                }
                else
                {
                    OnTextureChanged();
                }
            }
        }

        /// <summary>
        /// 高さ
        /// </summary>
        [XmlIgnore]
        public override float Height
        {
            get
            {
                // Makes the same choice as Width, using RealWorldHeight or V_Tiling.
                if (RealWorldScale)
                {
                    return GetBitmapValue(TextureProp.RealWorldHeight, 0f);
                }
                return GetBitmapValue(TextureProp.V_Tiling, 0f);
            }
            set
            {
                // Mirrors the Width setter, writing RealWorldHeight or V_Tiling depending on the
                // current scale mode.
                var setResult = RealWorldScale ? SetBitmapValue(TextureProp.RealWorldHeight, value) : SetBitmapValue(TextureProp.V_Tiling, value);
                if (setResult)
                {
                    OnNotFoundTexture();
                }
                else
                {
                    OnTextureChanged();
                }
            }
        }
    }

    /// <summary>
    /// テクスチャーの属性
    /// </summary>
    [Serializable]
    public struct TextureProp
    {
        /// <summary>
        /// RealWorldScale
        /// </summary>
        public string RealWorldScale { get; set; }
        /// <summary>
        /// RealWorldWidth
        /// </summary>
        public string RealWorldWidth { get; set; }
        /// <summary>
        /// U_Tiling
        /// </summary>
        public string U_Tiling { get; set; }
        /// <summary>
        /// RealWorldHeight
        /// </summary>
        public string RealWorldHeight { get; set; }
        /// <summary>
        /// V_Tiling
        /// </summary>
        public string V_Tiling { get; set; }
    }

}
