/*
 * Abstract material plugin that can carry a TextureBase and applies a stricter class check:
 * MAXScript must report the class as both defined and creatable.
 */
using Prinotix.MaxLayers;

namespace Prinotix.MaxBindings.Plugin
{
    public abstract class MaterialBase : PluginBase
    {
        protected MaterialBase(TextureBase texture)
        {
            Texture = texture;
        }

        protected MaterialBase()
        {
        }

        public abstract RenderFlags RenderFlags { get; set; }
        public abstract int DiffuseSlotIndex { get; set; }

        public virtual TextureBase Texture { get; set; }

        protected override bool IsValidClass(string className)
        {
            // The answer is cached after the first query, so later calls with a different
            // className return the first result.
            if (_isValidClass == null)
            {
                var compareScript = $"classOf {className} != UndefinedClass and {className}.creatable";
                _isValidClass = Maxscript.ExecuteBooleanMaxscriptQuery(compareScript);
            }

            return _isValidClass.Value;
        }
    }
}
