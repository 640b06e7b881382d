/*
 * Exposes the browser's embedded images as raw byte arrays. Each property fetches its named entry
 * from the shared ResourceManager for resourceCulture and casts the result to byte[].
 */
namespace Prinotix.Manager.Properties {
    /// <summary>
    ///   The browser's images of the Resources class; its resource manager is declared in Resources.Designer.cs.
    /// </summary>
    partial class Resources {
        
        internal static byte[] Add_File_to_Gallery {
            get {
                // GetObject yields null for a missing entry, so the property then returns null.
                object obj = ResourceManager.GetObject("Add_File_to_Gallery", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static byte[] edit {
            get {
                object obj = ResourceManager.GetObject("edit", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static byte[] Icon_Default {
            get {
                object obj = ResourceManager.GetObject("Icon_Default", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static byte[] next_big {
            get {
                object obj = ResourceManager.GetObject("next_big", resourceCulture);
                return ((byte[])(obj));
            }
        }
    }
}
