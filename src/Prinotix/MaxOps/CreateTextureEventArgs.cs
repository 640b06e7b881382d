/*
 * Passes one TextureInfo to a handler that creates a texture from it.
 */
using Prinotix.MaxBindings;
using System;

namespace Prinotix.MaxOps
{
    public class CreateTextureEventArgs : EventArgs
    {
        public CreateTextureEventArgs(TextureInfo textureInfo)
        {
            TextureInfo = textureInfo;
        }
        public TextureInfo TextureInfo { get; }
    }
}
