using System;
using System.Drawing;

namespace Prinotix.Drawing
{
    /// <summary>A 3D scene that Render3D has just read, with the file it came from.</summary>
    public class Read3dSceneEventArgs : EventArgs
    {
        public Read3dSceneEventArgs(Assimp.Scene scene, string fileName)
        {
            Scene = scene;
            FileName = fileName;
        }

        public Assimp.Scene Scene { get; }

        public string FileName { get; }
    }

    /// <summary>One frame of an animation that Render3D has drawn, with the share done so far.</summary>
    public class RenderFrameEventArgs : EventArgs
    {
        public RenderFrameEventArgs(string fileName, Image image, double progress, double framesPerSecond)
        {
            FileName = fileName;
            Image = image;
            Progress = progress;
            FramesPerSecond = framesPerSecond;
        }

        public string FileName { get; }

        public Image Image { get; }

        public double Progress { get; }

        public double FramesPerSecond { get; }
    }
}
