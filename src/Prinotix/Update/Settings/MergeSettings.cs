/*
 * Declares two option sets, one for merging models and one for merging materials.
 */
namespace Prinotix.Update.Settings
{
    public enum ModelMerge
    {
        /// <summary>
        /// Value zero, so an uninitialized ModelMerge is AsProxy.
        /// </summary>
        AsProxy,
        AsXref,
        AsSiniProxSi,
        AsSmartRefs
    }

    public enum MaterialMerge
    {
        UseSceneMaterial,
        UseMergedMaterial,
        KeepName,
        AutoRename,
        UseThis
    }
}
