/*
 * Each member has an explicit value from 0 to 13, so the numbers stay stable if members are
 * reordered; Unknown is 0, the default value.
 */
namespace Prinotix.Manager
{
    /// <summary>
    ///     Specific notification to target
    /// </summary>
    public enum Target
    {
        Unknown = 0,

        Explorer = 1,

        CommandPanel = 2,

        EnvironmentDialog = 3,

        RenderDialog = 4,

        ViewPort = 5,

        ViewPortAssign = 6,

        Node = 7,

        SlateMaterialEditorView = 8,

        SlateMaterialParameterEditor = 9,

        MaterialEditorCurrentMaterial = 10,

        MaterialEditorDragDropWindow = 11,

        BitmapTextureButton = 12,

        MaterialQTeditor = 13,
    }
}
