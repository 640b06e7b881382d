using Prinotix.Configuration;
using Prinotix.MaxOps;
using Prinotix.Product;

namespace Prinotix.Thumbnail.InteractiveRender;

/// <summary>
/// Outcome of one interactive sample render; only Ok means a result exists.
/// </summary>
internal enum SampleRenderStatus
{
    Ok,
    Busy,
    Failed,
    Unsupported,
    RendererCrashed
}
