/*
 * Implicit values from 0 in declaration order: CheckMissingPaths is 0, SetApplicationPaths is 7.
 */
namespace Prinotix.MaxOps
{
    public enum UtilityCommands
    {
        CheckMissingPaths,
        ClearMaterialEditor,
        ConfigureBitmapPaths,
        CheckNetworkPaths,
        ClearMaterials,
        ConfigurePaths,
        MtlCheckNetworkPath,
        SetApplicationPaths
    }
}
