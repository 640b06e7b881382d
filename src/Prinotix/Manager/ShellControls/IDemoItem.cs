/*
 * Lets an item expose an Asset as read-only data, and set it only through SetFileData.
 */
using static Prinotix.Manager.Assets.DemoAssets;

namespace Prinotix.Manager.ShellControls;

public interface IDemoItem
{
    Assets.DemoAssets.Asset AssetData {get; }
    void SetFileData(Assets.DemoAssets.Asset assetData);
}
