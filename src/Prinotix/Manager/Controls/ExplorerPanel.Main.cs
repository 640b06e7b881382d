using Prinotix.Manager.Assets;
using System.Threading;
using System.Windows.Forms;
using Prinotix.Forms;
using Prinotix.Manager.Forms;
using Prinotix.Manager.ShellControls;

namespace Prinotix.Manager.Controls
{
    /// <summary>
    /// The explorer panel's fields that its other parts set and read but do not declare.
    /// </summary>
    public sealed partial class ExplorerPanel
    {
        /// <summary>How many large previews are kept in memory, the oldest dropped first.</summary>
        private const int LargePreviewCacheCapacity = 16;

        private readonly PluginContext _properties;
        private MainFormBase _parentForm;

        private ShellListView explorerListView;
        private GalleryListView galleryListView;
        private AssetListView assetListView;
        public MaterialTreeView MaterialTree;
        internal PlaceObjectsPanel PanelPlaceObjects;

        private ToolStripButtonEx buttonGalleryTab;
        private ToolStripButtonEx buttonMaterialTreeTab;
        private ToolStripButtonEx buttonAssetsTab;
        private ToolStripMenuItem itemRows1;
        private ToolStripMenuItem itemRows2;
        private ToolStripMenuItem itemRows3;
        private ToolStripMenuItem itemRows4;

        private ModelsPanel modelSettingsPanel;
        private MaterialsPanel materialSettingsPanel;
        private TexturesPanel textureSettingsPanel;
        private IesPanel iesSettingsPanel;

        /// <summary>Fills the material tree's previews of the selected library or scene, one at a time.</summary>
        private readonly SingleThreadPool fillMatNodeWorker;

        /// <summary>The material item and the scene file item whose tree the worker fills.</summary>
        private MaterialListItem cacheMatItem;
        private MaxFileListItem _cacheMaxFileItem;

        private string _currentLargePreviewKey;
        private string _pendingLargePreviewKey;
        private long _pendingLargePreviewGeneration;
        private string _pivotActiveImage;
        private CancellationTokenSource _updateAssetsGalleryCts;
        private bool _switchProcessing;
    }
}
