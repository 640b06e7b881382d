/*
 * Turns the toolbar's check-all changes for color labels and versions into filter-changed
 * notifications on the shared asset filters, and defines a small immutable tag that carries an
 * operator string.
 */
using Autodesk.Max;
using static Prinotix.Configuration.FilterSettings;
using System.Drawing;
using System.Diagnostics.CodeAnalysis;
using System.Drawing.Drawing2D;
using System.Media;
using System.Windows.Forms;

using Color = System.Drawing.Color;


namespace Prinotix.Manager.Controls.ToolMenuStrip
{
    public partial class ExplorerToolStrip : UserControl
    {
      #region event handler                                                                                             
         
      /// <summary>
      /// Passes the toolbar as sender and names only the color-label filter as changed.
      /// </summary>
      private void OnCheckAllColorLabelsChanged()
      {
         AssetFilters.RaiseFiltersChanged(this,
                                          AssetFilter.ColorLabel);
      }

      /// <summary>
      /// Same notification as for color labels, but naming the version filter.
      /// </summary>
      private void OnCheckAllVersionsChanged()
      {
         AssetFilters.RaiseFiltersChanged(this,
                                          AssetFilter.Version);
      }
      #endregion
      #region members                                                                                                   
      private sealed class CustomConditionTag
      {
         public CustomConditionTag(string op)
         {
            Operator = op;
         }

         /// <summary>
         /// Set only by the constructor and has no setter, so it never changes afterwards.
         /// </summary>
         public string Operator { get; }
      }
      #endregion
   }
}
