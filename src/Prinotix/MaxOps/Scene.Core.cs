namespace Prinotix.MaxOps
{
    // The open scene, as the asset browser asks the host for it: its file and the material editor's renderer.
    public static partial class Scene
    {
        /// <summary>The path of the open scene file; empty for an unsaved scene or without a host.</summary>
        public static string MaxFileName => MaxScript.OnExecuteMaxScript<string>("maxFilePath + maxFileName") ?? string.Empty;

        public static partial class Renderers
        {
            /// <summary>The class of the material editor's renderer; empty without a host.</summary>
            public static string MeditRend => MaxScript.OnExecuteMaxScript<string>("(classOf renderers.medit) as string") ?? string.Empty;
        }
    }
}
