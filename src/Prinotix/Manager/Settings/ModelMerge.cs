/*
 * Defines the four named modes a model-merge setting can take.
 */
namespace Prinotix.Manager.Settings
{
    public enum ModelMerge
    {
        AsProxy,
        AsXref,
        AsSiniProxSi,
        AsSmartRefs
    }
}
