/*
 * Exposes a model's geometry string together with its face and vertex counts as longs.
 */
namespace Prinotix.Manager.AssetData;

internal interface IModelData
{
    string Geometry { get; }
    long Faces { get; }
    long Vertices { get; }
}
