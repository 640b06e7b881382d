using System.Drawing;
using System.Windows.Forms;
using Prinotix.Manager.Thumbnail;
using IESClass = Prinotix.Configuration.Settings.IESClass;

namespace Prinotix.Thumbnail.InteractiveRender
{
    /// <summary>
    /// Renders the light pictures (or diagrams) of IES photometric files with the IES settings of
    /// the panel; a change of settings renders the queued files again with the new ones.
    /// </summary>
    public sealed class RenderIES : Render3dFiles
    {
        private readonly IESClass _settings;

        public RenderIES(IESClass settings)
        {
            _settings = settings ?? new IESClass();
        }

        public override Image Render(ListViewItem item, int renderSize, int frame = 0)
        {
            if (item == null || string.IsNullOrWhiteSpace(item.Name))
            {
                return null;
            }
            return _settings.RenderDiagramm
                ? IesRender.GetIesDiagramm(item.Name, renderSize)
                : IesRender.GetIesImage(item.Name, renderSize, _settings.Brightness, _settings.Distance, _settings.Zoom, _settings.Exposive,
                    _settings.Xangle, _settings.Yangle, _settings.Zangle, _settings.Kelvin);
        }

        /// <summary>The pictures being rendered were made with the old settings: they are dropped.</summary>
        public void OnSettingsChanged()
        {
            Stop();
        }
    }
}
