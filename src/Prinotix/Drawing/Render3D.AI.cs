namespace Prinotix.Drawing
{
    public sealed partial class Render3D
    {
        /// <summary>Whether renders are logged; the AI indexer turns it off for its model previews.</summary>
        public static bool EnableLogging { get; set; } = true;
    }
}
