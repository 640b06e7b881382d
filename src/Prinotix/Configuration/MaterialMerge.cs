/*
 * Ways to settle a merged material against a scene material: keep one, rename, or ask.
 */
namespace Prinotix.Configuration
{
	public enum MaterialMerge
	{
		UseSceneMaterial,
		UseMergedMaterial,
		KeepName,
		AutoRename,
		AskUser
	}
}
