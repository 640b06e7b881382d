/*
 * Fetches the raw bytes of the pivot-point images from the assembly's embedded resources by string
 * key. Each property asks ResourceManager for the object stored under its own name, using
 * resourceCulture, and casts it to byte[]; ResourceImages then turns those bytes into bitmaps.
 * Nothing is cached here, so every read repeats the lookup. The properties are in string-sort
 * order, which is why sphere_10 through sphere_19 come before sphere_2.
 */
namespace Prinotix.Manager.Forms.Properties {
    /// <summary>
    ///   The pivot images of the Resources class; its resource manager is declared in Resources.Designer.cs.
    /// </summary>
    partial class Resources {
        
        /// <summary>
        /// Internal access means only code in the same assembly, such as ResourceImages, can read
        /// these arrays. The key string must match the resource name exactly, since ResourceManager
        /// compares names case-sensitively unless its IgnoreCase flag is set.
        /// </summary>
        internal static byte[] pivot_empty {
            get {
                // When resourceCulture is null, GetObject uses the current thread's UI culture;
                // when it is set, that culture is used for every property in this class. If no
                // resource with this name exists in that culture or its fallbacks, GetObject
                // returns null.
                object obj = ResourceManager.GetObject("pivot_empty", resourceCulture);
                // Casting null to byte[] gives null without error, so a missing resource shows up
                // later as ArgumentNullException from the MemoryStream in ResourceImages. A
                // resource stored as some other type, such as a Bitmap, throws
                // InvalidCastException here instead.
                return ((byte[])(obj));
            }
        }
        
        /// <summary>
        /// The property name and the key string are written separately, so a property renamed
        /// without changing its string still reads the old resource.
        /// </summary>
        internal static byte[] sphere_1 {
            get {
                object obj = ResourceManager.GetObject("sphere_1", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static byte[] sphere_10 {
            get {
                object obj = ResourceManager.GetObject("sphere_10", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static byte[] sphere_11 {
            get {
                object obj = ResourceManager.GetObject("sphere_11", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static byte[] sphere_12 {
            get {
                object obj = ResourceManager.GetObject("sphere_12", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static byte[] sphere_13 {
            get {
                object obj = ResourceManager.GetObject("sphere_13", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static byte[] sphere_14 {
            get {
                object obj = ResourceManager.GetObject("sphere_14", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static byte[] sphere_15 {
            get {
                object obj = ResourceManager.GetObject("sphere_15", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static byte[] sphere_16 {
            get {
                object obj = ResourceManager.GetObject("sphere_16", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static byte[] sphere_17 {
            get {
                object obj = ResourceManager.GetObject("sphere_17", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static byte[] sphere_18 {
            get {
                object obj = ResourceManager.GetObject("sphere_18", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static byte[] sphere_19 {
            get {
                object obj = ResourceManager.GetObject("sphere_19", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        /// <summary>
        /// sphere_2 follows sphere_19 because "sphere_19" sorts before "sphere_2" character by
        /// character. Position in this file has no effect on lookups, which go by name only.
        /// </summary>
        internal static byte[] sphere_2 {
            get {
                object obj = ResourceManager.GetObject("sphere_2", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static byte[] sphere_20 {
            get {
                object obj = ResourceManager.GetObject("sphere_20", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static byte[] sphere_21 {
            get {
                object obj = ResourceManager.GetObject("sphere_21", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static byte[] sphere_22 {
            get {
                object obj = ResourceManager.GetObject("sphere_22", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static byte[] sphere_23 {
            get {
                object obj = ResourceManager.GetObject("sphere_23", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static byte[] sphere_24 {
            get {
                object obj = ResourceManager.GetObject("sphere_24", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static byte[] sphere_25 {
            get {
                object obj = ResourceManager.GetObject("sphere_25", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static byte[] sphere_26 {
            get {
                object obj = ResourceManager.GetObject("sphere_26", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static byte[] sphere_27 {
            get {
                object obj = ResourceManager.GetObject("sphere_27", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static byte[] sphere_3 {
            get {
                object obj = ResourceManager.GetObject("sphere_3", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static byte[] sphere_4 {
            get {
                object obj = ResourceManager.GetObject("sphere_4", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static byte[] sphere_5 {
            get {
                object obj = ResourceManager.GetObject("sphere_5", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static byte[] sphere_6 {
            get {
                object obj = ResourceManager.GetObject("sphere_6", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static byte[] sphere_7 {
            get {
                object obj = ResourceManager.GetObject("sphere_7", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static byte[] sphere_8 {
            get {
                object obj = ResourceManager.GetObject("sphere_8", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        /// <summary>
        /// A new image needs an entry with a key equal to its resource name. To keep the string
        /// order, sphere_28 would go between sphere_27 and sphere_3.
        /// </summary>
        internal static byte[] sphere_9 {
            get {
                object obj = ResourceManager.GetObject("sphere_9", resourceCulture);
                return ((byte[])(obj));
            }
        }
    }
}
