/*
 * Pairs an icon id with its match score as a small value type.
 */
using System.Windows.Forms;
using Prinotix.Configuration;
using Prinotix.Manager.Assets;
using VelroRen.Core.Services;

namespace Prinotix.Manager.Controls.ToolMenuStrip;

internal struct IconAiMatch
{
  public long  IconId;
  public float Score;
}
