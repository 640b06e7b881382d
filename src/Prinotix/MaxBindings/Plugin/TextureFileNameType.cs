/*
 * Implicit values: String is 0 and Bitmap is 1, so reordering swaps them.
 */
using System;

namespace Prinotix.MaxBindings.Plugin
{
    public enum TextureFileNameType { String, Bitmap };
}
