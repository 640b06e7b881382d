/*
 * Holds file-extension strings as constants and exposes a list of 3D formats built from some of
 * those constants plus inline literals.
 */
namespace Prinotix.Manager.Settings
{
    public struct Extensions
    {
        /// <summary>
        /// Every value has the leading dot and is lowercase, so any extension compared against
        /// these needs the same form.
        /// </summary>
        public const string MAX     = ".max";
        public const string MAXC    = ".maxc";
        public const string SKP     = ".skp";
        public const string _3DS    = ".3ds";
        public const string DAE     = ".dae";
        public const string OBJ     = ".obj";
        public const string FBX     = ".fbx";
        public const string DWG     = ".dwg";
        public const string RVT     = ".rvt";
        public const string RFA     = ".rfa";
        public const string GSM     = ".gsm";
        public const string PNG     = ".png";
        public const string VRSCAN  = ".vrscan";
        public const string GrowFX  = ".gfx";
        public const string FrProxy = ".fpx";
        public const string IES     = ".ies";
        public const string BIP     = ".bip";
        public const string RPC     = ".rpc";
        public const string BVH     = ".bvh";
        public const string CSM     = ".csm";
        public const string SBSAR   = ".sbsar";


        /// <summary>
        /// Each get builds a new array, so a caller that edits the result does not affect later
        /// callers; MAX, SKP and similar constants are not included.
        /// </summary>
        public static string[] Formats3D
        {
            get
            {
                return new string[] { _3DS, OBJ, FBX, BVH, DAE, ".stp", ".stl", ".ply", ".gltf", ".glb", ".assbin", ".assxml", ".x3d", ".3mf", ".dxf" };
            }
        }

    }
}
