/*
 * Abstract texture-map plugin bound to one scene map through AnimHandle, with helpers that read
 * and write that map's properties by running MAXScript. Each helper's script finds the map with
 * getAnimByHandle, checks that its superclass is textureMap, and wraps the property access in
 * try/catch, so a missing map or property yields a fallback value instead of a script error.
 * Subclasses raise NotFoundTexture and TextureChanged through the protected On methods.
 */
using System;
using System.Globalization;
using System.Xml.Serialization;
using Prinotix.MaxOps;

namespace Prinotix.MaxBindings.Plugin
{
    public abstract class TextureBase : PluginBase
    {
        public event EventHandler NotFoundTexture;
        public event EventHandler TextureChanged;

        /// <summary>
        /// The handle defaults to 0; TextureInfo binds a texture to a real map by passing its
        /// handle to Clone.
        /// </summary>
        protected TextureBase(ulong handle = 0)
        {
            AnimHandle = handle;
        }

        public abstract TextureBase Clone(ulong handle);

        public abstract RenderFlags RenderFlags { get; set; }

        [XmlIgnore]
        public abstract bool RealWorldScale { get; set; }

        public abstract bool IsRealWorldSupport { get; set; }

        [XmlIgnore]
        public abstract float Width { get; set; }

        [XmlIgnore]
        public abstract float Height { get; set; }

        #region Methods

        /// <summary>
        /// A blank property returns defaultVal without running MAXScript; otherwise defaultVal is
        /// written into the script as the fallback, so with 100f the script begins with returnVal =
        /// 100.
        /// </summary>
        protected internal T GetBitmapValue<T>(string property, T defaultVal)
        {
            if (string.IsNullOrWhiteSpace(property))
                return defaultVal;

            return MaxScript.OnExecuteMaxScript<T>(
                string.Format(CultureInfo.CurrentUICulture,
                "(   local returnVal = {1};   local bmTexture = getAnimByHandle {0};   \t  if superClassOf bmTexture == textureMap do (   \t\t   returnVal = try(bmTexture.{2})catch({1});   \t);   returnVal)",
                AnimHandle, defaultVal, property), default(Product.Plugin));
        }
        
        /// <summary>
        /// The script returns false when the assignment succeeds, and true when the map is missing
        /// or the assignment throws; a blank property returns false without running it. If the
        /// material editor is open on this map, it also refreshes the editor slot.
        /// </summary>
        protected bool SetBitmapValue<T>(string property, T newValue)
        {
            if (string.IsNullOrWhiteSpace(property))
                return false;

            return MaxScript.OnExecuteMaxScript<bool>(
                string.Format(CultureInfo.InvariantCulture,
                "(   local returnVal = {2};   local bmTexture = getAnimByHandle {0};   \t if superClassOf bmTexture == textureMap do (   \t\t   returnVal = try(bmTexture.{3}={1};false)catch({2});          if (MatEditor.IsOpen() and medit.GetCurMtl() == bmTexture) do              medit.SetActiveMtlSlot activeMeditSlot false;   \t);   returnVal)",
                AnimHandle, newValue, true, property), default(Product.Plugin));
        }

        #endregion

        #region Method - Protected

        [XmlIgnore]
        public ulong AnimHandle { get; protected set; }

        public virtual string DefaultFileNameProperty { get; set; }

        public virtual TextureFileNameType TextureFileNameType { get; set; }

        protected void OnNotFoundTexture()
        {
            NotFoundTexture?.Invoke(this, EventArgs.Empty);
        }

        protected void OnTextureChanged()
        {
            TextureChanged?.Invoke(this, EventArgs.Empty);
        }

        #endregion
    }
}
