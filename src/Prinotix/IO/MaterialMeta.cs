/*
 * Builds item metadata for a material, keyed by its numeric item id converted to text.
 */
using System;

namespace Prinotix.IO
{
    public class MaterialMeta : ItemMeta
    {

        public MaterialMeta(long itemiD) : base(Convert.ToString(itemiD)) { }


    }
}
