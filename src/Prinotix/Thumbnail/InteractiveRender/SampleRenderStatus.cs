/*
 * Enumerates sample render outcomes; Ok is zero and therefore the enum's default value.
 */
using Prinotix.Configuration;
using Prinotix.MaxOps;
using Plugin = Prinotix.Product.Plugin;

namespace Prinotix.Thumbnail.InteractiveRender;

internal enum SampleRenderStatus
{
    Ok,
    Busy,
    Failed,
    Unsupported,
    RendererCrashed
}
