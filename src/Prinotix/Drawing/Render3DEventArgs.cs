using System;
using System.Drawing;

namespace Prinotix.Drawing
{
    /// <summary>A 3D file's scene, as soon as Render3D has read it.</summary>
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

    /// <summary>One rendered frame of an animated 3D file, with the share of frames done (0-100).</summary>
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
