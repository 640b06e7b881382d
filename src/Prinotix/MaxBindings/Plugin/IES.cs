using System;

namespace Prinotix.MaxBindings.Plugin
{
    /// <summary>
    /// IES
    /// </summary>
    [Serializable]
    public class IES : IESBase
    {
        /// <summary>
        /// 表示名
        /// </summary>
        public override string DisplayName { get; set; }

        /// <summary>
        /// レンダーフラグ
        /// </summary>
        public override RenderFlags RenderFlags { get; set; }
    }
}
