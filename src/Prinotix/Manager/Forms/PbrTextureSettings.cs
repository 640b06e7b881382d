/*
 * Holds an immutable pairing of a texture type with a mask string, both set only through the
 * constructor.
 */
using Prinotix.MaxBindings;

namespace Prinotix.Manager.Forms
{
    readonly struct PbrTextureSettings
    {
        public PbrTextureSettings(TextureTypes textureType, string mask)
        {
            TextureType = textureType;
            Mask = mask;
        }

        public TextureTypes TextureType { get; }
        public string Mask { get; }


    }
}
