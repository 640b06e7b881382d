/*
 * Numbers the three asset option panels, starting from 0.
 */
namespace Prinotix.Manager.Controls
{
    enum AssetOptionPanel
    {
        ScenesList = 0,
        ReplacePanel = 1,
        CollectPanel = 2
    }
}
