using static Prinotix.Manager.Assets.DemoAssets;

namespace Prinotix.Manager.ShellControls;

public interface IDemoItem
{
    Asset AssetData {get; }
    void SetFileData(Asset assetData);
}
