// Stand-in for Ab3d.PowerToys.Assimp, AB4D's Assimp importer for WPF 3D, which no package serves: the
// importer, the converter and the animation controller that the asset viewer and the 3D thumbnail
// renderer build. It imports nothing (AssimpNet here reads no format).
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media.Media3D;

namespace Ab3d.Assimp
{
    using global::Assimp;
    using global::Assimp.Unmanaged;

    public class AssimpWpfImporter : IDisposable
    {
        /// <summary>Reads the file when AssimpNet knows its format; here it knows none.</summary>
        public Scene ReadFileToAssimpScene(string fileName)
        {
            return AssimpLibrary.Instance.IsExtensionSupported(Path.GetExtension(fileName)) ? new Scene() : null;
        }

        /// <summary>Reads a file's content by the format its extension (formatHint) names.</summary>
        public Scene ReadFileToAssimpScene(Stream stream, string formatHint)
        {
            return AssimpLibrary.Instance.IsExtensionSupported(formatHint) ? new Scene() : null;
        }

        public void Dispose() { }
    }

    public class AssimpWpfConverter
    {
        /// <summary>
        /// The WPF model of the scene: a group that holds one model per mesh. No meshes are read
        /// here, so the group stays empty.
        /// </summary>
        public Model3D ConvertAssimpModel(Scene scene, string texturesPath, Func<string, Stream> resolveResource)
        {
            return scene == null ? null : new Model3DGroup();
        }
    }

    public class SkeletonNode
    {
        public SkeletonNode Parent { get; set; }
        public List<SkeletonNode> Children { get; } = new List<SkeletonNode>();
        public Matrix3D CurrentWorldMatrix { get; set; } = Matrix3D.Identity;
        public Matrix3D FinalMatrix { get; set; } = Matrix3D.Identity;
    }

    public class Skeleton
    {
        public SkeletonNode RootSkeletonNode { get; set; }
        public Matrix3D RootSkeletonNodeMatrix { get; set; } = Matrix3D.Identity;
    }

    /// <summary>
    /// Plays the animations of a scene on its converted model: the frame range is that of the
    /// selected animation (none here, since no animation is read), and frames are only counted.
    /// </summary>
    public class AssimpAnimationController
    {
        private readonly Scene _scene;

        public AssimpAnimationController(Scene scene, AssimpWpfConverter converter)
        {
            _scene = scene;
            if (scene.HasAnimations)
                SelectAnimation(scene.Animations[0]);
        }

        public event EventHandler AfterFrameUpdated;

        public Animation SelectedAnimation { get; private set; }
        public List<Skeleton> Skeletons { get; } = new List<Skeleton>();
        public bool HasSkeletalAnimation => Skeletons.Count > 0;
        public double FirstFrameNumber { get; private set; }
        public double LastFrameNumber { get; private set; }
        public double FramesPerSecond { get; set; } = 30;
        public double CurrentFrameNumber { get; private set; } = double.NaN;
        public double FrameNumberOffset { get; set; }
        public bool AutoReverse { get; set; }
        public bool AutoRepeat { get; set; }
        public bool IsAnimating { get; private set; }
        public bool IsAnimationPaused { get; private set; }

        public void SelectAnimation(Animation animation)
        {
            SelectedAnimation = animation;
            FirstFrameNumber = LastFrameNumber = 0;
        }

        public void SelectAnimation(string name)
        {
            SelectAnimation(_scene.Animations.Find(animation => animation.Name == name));
        }

        public void StartAnimation()
        {
            IsAnimating = true;
            IsAnimationPaused = false;
            GoToFrame(FirstFrameNumber + FrameNumberOffset);
        }

        public void PauseAnimation()
        {
            IsAnimationPaused = IsAnimating;
            IsAnimating = false;
        }

        public void StopAnimation()
        {
            IsAnimating = IsAnimationPaused = false;
        }

        public void GoToFrame(double frameNumber)
        {
            CurrentFrameNumber = Math.Max(FirstFrameNumber, Math.Min(LastFrameNumber, frameNumber));
            AfterFrameUpdated?.Invoke(this, EventArgs.Empty);
        }
    }
}
