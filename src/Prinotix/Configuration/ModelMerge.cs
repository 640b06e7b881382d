/*
 * Four modes for bringing a model in, each as a reference or proxy kind.
 */
namespace Prinotix.Configuration
{
	public enum ModelMerge
	{
		AsProxy,
		AsXref,
		AsSiniProxSi,
		AsSmartRefs,
	}
}
