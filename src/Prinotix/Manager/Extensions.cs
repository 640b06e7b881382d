/*
 * Collects file-extension constants for the asset formats the program deals with, plus two lists
 * built from them and a photometric-file check. Each constant is a lower-case extension with its
 * leading dot. ProxyExtensions and Formats3D build a new array on every read, so a caller may
 * change its copy without affecting other callers. IsPhotometric compares the end of a path with
 * the IES and LDT constants, ignoring case.
 */
using System;

namespace Prinotix.Manager
{
    /// <summary>
    /// A struct used only as a holder of constants and static members; it has no instance data.
    /// </summary>
    public struct Extensions
    {
        #region 3D formats
        //vray
        public const string VR_MESH = ".vrmesh";

        //corona
        public const string CORONA_MESH = ".cgeo";
        #endregion

        #region renderer3Dproxy
        public const string FrProxy = ".fpx";
        public const string FStormProxy = ".fstormmesh";
        public const string OctaneProxy = ".octprx";
        #endregion

        #region 3D formats
        /// <summary>
        /// Some of these strings, such as .max and .maxc, are also written as literals in
        /// RelinkSettings' default most-used extensions, so changing a constant here does not
        /// change that list.
        /// </summary>
        public const string MAX = ".max";
        public const string MAXC = ".maxc";
        public const string SKP = ".skp";
        public const string _3DS = ".3ds";
        public const string DAE = ".dae";
        public const string OBJ = ".obj";
        public const string FBX = ".fbx";
        public const string FLT = ".flt";
        #endregion
        
        #region 2D formats
        public const string DWG = ".dwg";
        public const string RVT = ".rvt";
        public const string RFA = ".rfa";
        public const string GSM = ".gsm";
        public const string PNG = ".png";
        public const string GIF = ".gif";
        public const string TIF = ".tif";
        #endregion

        #region other
        public const string VRSCAN = ".vrscan";
        public const string VRSCENE = ".vrscene";
        public const string GrowFX = ".gfx";
        public const string IES = ".ies";
        public const string LDT = ".ldt";
        public const string BIP = ".bip";
        public const string RPC = ".rpc";
        public const string BVH = ".bvh";
        public const string CSM = ".csm";
        public const string SBSAR = ".sbsar";
        public const string IFL = ".ifl";
        #endregion
        
        /// <summary>
        /// Render proxy file extensions
        /// </summary>
        public static string[] ProxyExtensions
        {
            get
            {
                // Entries without a constant are written as literals; .ply is in this list and in
                // Formats3D, so a .ply path counts both as a proxy and as a 3D format.
                return new[]
                {
                    //vray
                    VR_MESH,
                    //FireRender
                    FrProxy,
                    //ForceStorm
                    FStormProxy,
                    //mib
                    ".mib",
                    //octane
                    OctaneProxy,
                    //corona
                    CORONA_MESH,
                    ".cproxy",
                    ".cmesh",
                    ".cbin",
                    ".czmesh",
                    //mental ray
                    ".mxs",
                    //indigorenderer
                    ".igmesh",
                    //redshift
                    ".rs",
                    //arnold
                    ".ass",
                    //ply gaussian splatting
                    ".ply",
                    //alembic
                    ".abc"
                };
            }
        }

        /// <summary>
        /// 3D formats extensions for Assimp IO
        /// </summary>
        public static string[] Formats3D
        {
            get
            {
                // Mixes constants and literals; .mesh.xml holds two dots, so a check that takes
                // only the last extension of a path, as Path.GetExtension does, sees .xml.
                return new[]
                {
                    _3DS,
                    OBJ,
                    FBX,
                    BVH,
                    DAE,
                    ".stp",
                    ".stl",
                    ".ply",
                    ".gltf",
                    ".glb",
                    ".assbin",
                    ".assxml",
                    ".x3d",
                    ".3mf",
                    ".dxf",
                    ".usd",
                    ".usda",
                    ".usdc",
                    ".usdz",
                    ".3d",
                    ".3ds",
                    ".ac",
                    ".ac3d",
                    ".acc",
                    ".amf",
                    ".ase",
                    ".ask",
                    ".b3d",
                    ".blend",
                    ".bsp",
                    ".bvh",
                    ".cob",
                    ".csm",
                    ".dae",
                    ".enff",
                    ".hmp",
                    ".ifc",
                    ".ifczip",
                    ".iqm",
                    ".irr",
                    ".irrmesh",
                    ".lwo",
                    ".lws",
                    ".lxo",
                    ".md2",
                    ".md3",
                    ".md5anim",
                    ".md5camera",
                    ".md5mesh",
                    ".mdc",
                    ".mdl",
                    ".mesh",
                    ".mesh.xml",
                    ".mot",
                    ".ms3d",
                    ".ndo",
                    ".nff",
                    ".obj",
                    ".off",
                    ".ogex",
                    ".pk3",
                    ".pmx",
                    ".prj",
                    ".q3o",
                    ".q3s",
                    ".raw",
                    ".scn",
                    ".sib",
                    ".smd",
                    ".step",
                    ".ter",
                    ".uc",
                    ".vta",
                    ".x",
                    ".x3db",
                    ".xgl",
                    ".zae",
                    ".zgl"
                };
            }
        }


        /// <summary>
        /// Null gives false; otherwise only the ending counts, ignoring case, so lamp.IES is
        /// photometric while lamp.ies.bak is not.
        /// </summary>
        public static bool IsPhotometric(string path)
        {
            return path != null && (path.EndsWith(IES, StringComparison.OrdinalIgnoreCase) ||
                path.EndsWith(LDT, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Two material library kinds, where Mat is 0 and VrMat is 1.
        /// </summary>
        public enum MatLIbType
        {
            Mat,
            VrMat
        }
    }
}
