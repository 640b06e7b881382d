using System;
using System.Xml.Serialization;

namespace Prinotix.MaxBindings.Plugin
{
    /// <summary>
    /// マテリアル
    /// </summary>
    [Serializable]
    public class Material : MaterialBase
    {
        /// <summary>
        /// ロードマテリアル
        /// </summary>
        /// <param name="texture"></param>
        public Material(TextureBase texture) : base(texture)
        {
        }

        /// <summary>
        /// Create Default
        /// </summary>
        public Material() : base()
        {
        }

        /// <summary>
        /// レンダリングフラグ
        /// </summary>
        public override RenderFlags RenderFlags { get; set; }
        /// <summary>
        /// DiffuseのIndex
        /// </summary>
        public override int DiffuseSlotIndex { get; set; }

        /// <summary>
        /// マテリアルのクラス名
        /// </summary>
        public override string ClassName { get; set; }
        /// <summary>
        /// マテリアルの表示名
        /// </summary>
        public override string DisplayName { get; set; }

        /// <summary>
        /// テクスチャ
        /// </summary>
        [XmlIgnore]
        public override TextureBase Texture { get; set; }
    }
}
