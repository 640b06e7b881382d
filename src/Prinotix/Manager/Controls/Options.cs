/*
 * Declares the asset option panels and a contract for category entries with settings, type,
 * visibility and option reloading.
 */
using System.Windows.Forms;
using Prinotix.Configuration;
using Plugin = Prinotix.Product.Plugin;

namespace Prinotix.Manager.Controls;

internal enum AssetOptionPanel
{
  ScenesList,
  ReplacePanel,
  CollectPanel
}

internal interface ICategoryType
{
  Configuration Setting { get; }
  AssetCategory Type { get; }
  bool Visible { get; set; }

  void ReloadOptions();
}
