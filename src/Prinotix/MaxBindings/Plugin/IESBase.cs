/*
 * Abstract plugin type that adds a settable RenderFlags value to PluginBase.
 */
namespace Prinotix.MaxBindings.Plugin
{
    public abstract class IESBase : PluginBase
    {
        public abstract RenderFlags RenderFlags { get; set; }
    }
}
