namespace Prinotix.Thumbnail.InteractiveRender
{
    /// <summary>
    /// Required data to initiate a render.
    /// </summary>
    /// <typeparam name="T">Type of the item</typeparam>
    public interface IRenderData<out T>
    {
        /// <summary>
        /// The intended thumbnail size for the rendering.
        /// </summary>
        int RenderSize { get; }
        /// <summary>
        /// The item to be rendered.
        /// <para>It can either be a scene or a material.</para>
        /// </summary>
        T Item { get; }
        /// <summary>
        /// The path of output file of the image.
        /// <para>Any media file should only be created in a <see cref="Prinotix.AssetRenderTaskStruct.EnabledTaskCulling"/> task where otherwise undoable scene modification is allowed.</para>
        /// </summary>
        string OutputFile { get; }
        /// <summary>
        /// Typically the frame pointing to the mid part of the  animation clips for the highest possibilities to capture moving visuals and minimal chances of fading to black.
        /// </summary>
        int StartFrame { get; }
    }
}
