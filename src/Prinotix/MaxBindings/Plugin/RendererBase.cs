/*
 * Abstract renderer descriptor whose creatability is a stored flag rather than a MAXScript query,
 * and whose class name can be set directly through SetClassName.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Prinotix.MaxBindings.Plugin
{
    public abstract class RendererBase : PluginBase
    {
        public abstract List<long> ClassID { get; set; }

        /// <summary>
        /// The auto-property replaces the base getter, so no MAXScript check runs and the value
        /// stays false until it is set internally.
        /// </summary>
        [XmlIgnore]
        public override bool IsCreatable { get; internal set; }
        public abstract RenderFlags RenderFlags { get; set; }
        public abstract RenderFlags Parent { get; set; }
        public abstract Proxy Proxy { get; set; }
        public abstract Proxy[] Proxies { get; set; }
        public abstract Texture Texture { get; set; }
        public abstract MaterialBase Material { get; set; }

        public void SetClassName(string className)
        {
            _className = className;
        }
    }
}
