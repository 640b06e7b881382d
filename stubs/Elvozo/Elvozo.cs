// Stand-in for the Elvozo WPF 3D viewport helpers, which no package serves: the cameras, camera
// controllers, visuals, Assimp importer and converter and animation controller that the asset viewer
// and the 3D thumbnail renderer build. It keeps the settings it is given and walks model trees; it
// renders nothing (a camera gives no bitmap) and imports nothing (AssimpNet here reads no format).
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;

namespace Elvozo
{
    public static class Extensions
    {
        private static readonly ConditionalWeakTable<DependencyObject, string> Names = new ConditionalWeakTable<DependencyObject, string>();

        public static void SetName(this DependencyObject element, string name)
        {
            Names.Remove(element);
            Names.Add(element, name);
        }

        public static string GetName(this DependencyObject element)
        {
            return Names.TryGetValue(element, out var name) ? name : null;
        }

        public static ModelVisual3D CreateModelVisual3D(this Model3D model)
        {
            return new ModelVisual3D { Content = model };
        }

        public static Point3D GetCenterPosition(this Rect3D rect)
        {
            return new Point3D(rect.X + rect.SizeX / 2, rect.Y + rect.SizeY / 2, rect.Z + rect.SizeZ / 2);
        }

        public static void IterateGeometryModel3DObjects(this Model3D model, Transform3D parentTransform, Action<GeometryModel3D, Transform3D> callback)
        {
            Utilities.ModelIterator.IterateGeometryModel3DObjects(model, parentTransform, callback);
        }
    }
}

namespace Elvozo.Utilities
{
    public static class ModelIterator
    {
        /// <summary>
        /// Calls back for every GeometryModel3D under model (through groups), with the transform
        /// of its parents combined with its own.
        /// </summary>
        public static void IterateGeometryModel3DObjects(Model3D model, Transform3D parentTransform, Action<GeometryModel3D, Transform3D> callback)
        {
            if (model == null)
                return;
            var transform = Combine(parentTransform, model.Transform);
            if (model is GeometryModel3D geometry)
                callback(geometry, transform);
            else if (model is Model3DGroup group)
                foreach (var child in group.Children)
                    IterateGeometryModel3DObjects(child, transform, callback);
        }

        private static Transform3D Combine(Transform3D parent, Transform3D own)
        {
            if (parent == null)
                return own;
            if (own == null)
                return parent;
            var group = new Transform3DGroup();
            group.Children.Add(own);
            group.Children.Add(parent);
            return group;
        }
    }
}

namespace Elvozo.Common.Cameras
{
    public enum ShowCameraLightType
    {
        Never,
        Auto,
        Always,
    }
}

namespace Elvozo.Common.Models
{
    public enum LineCap
    {
        Flat,
        Round,
    }
}

namespace Elvozo.Cameras
{
    using Elvozo.Common.Cameras;

    public abstract class BaseCamera : FrameworkElement
    {
        public ShowCameraLightType ShowCameraLight { get; set; } = ShowCameraLightType.Auto;

        public System.Windows.Controls.Viewport3D TargetViewport3D { get; set; }

        public virtual void Refresh() { }

        /// <summary>Nothing is rendered here: there is no bitmap.</summary>
        public BitmapSource RenderToBitmap(int width, int height, int antialiasingLevel, Brush background, int dpi)
        {
            return null;
        }
    }

    public class TargetPositionCamera : BaseCamera
    {
        public Point3D TargetPosition { get; set; }
        public double Distance { get; set; }
        public double Heading { get; set; }
        public double Attitude { get; set; }
    }
}

namespace Elvozo.Controls
{
    using Elvozo.Cameras;

    public class MouseCameraController : FrameworkElement
    {
        [Flags]
        public enum MouseAndKeyboardConditions
        {
            Disabled = 0,
            LeftMouseButtonPressed = 1,
            MiddleMouseButtonPressed = 2,
            RightMouseButtonPressed = 4,
        }

        public MouseAndKeyboardConditions RotateCameraConditions { get; set; }
        public MouseAndKeyboardConditions MoveCameraConditions { get; set; }
        public BaseCamera TargetCamera { get; set; }
        public UIElement EventsSourceElement { get; set; }
    }

    public class ViewCubeCameraController : System.Windows.Controls.Control
    {
        public bool IsRotationCircleShown { get; set; } = true;
        public double CubeSize { get; set; }
        public double CubeEdgeSize { get; set; }
    }
}

namespace Elvozo.Visuals
{
    using Elvozo.Common.Models;

    public class LightingRigVisual3D : ModelVisual3D
    {
        public Color AmbientLightColor { get; set; }
        public Color KeyLightColor { get; set; }
        public Color FillLightColor { get; set; }
        public Color BackLightColor { get; set; }
        public double KeyLightHeading { get; private set; }
        public double KeyLightAttitude { get; private set; }

        public void SetKeyLightDirection(double heading, double attitude)
        {
            KeyLightHeading = heading;
            KeyLightAttitude = attitude;
        }
    }

    public class LineVisual3D : ModelVisual3D
    {
        public Point3D StartPosition { get; set; }
        public Point3D EndPosition { get; set; }
        public double LineThickness { get; set; } = 1;
        public Color LineColor { get; set; }
        public LineCap EndLineCap { get; set; }
    }

    public class WireGridVisual3D : ModelVisual3D
    {
        public Point3D CenterPosition { get; set; }
        public Size Size { get; set; }
        public int HeightCellsCount { get; set; }
        public int WidthCellsCount { get; set; }
        public double LineThickness { get; set; } = 1;
        public Color LineColor { get; set; }
    }

    public class SphereVisual3D : ModelVisual3D
    {
        public double Radius { get; set; } = 1;
        public Point3D CenterPosition { get; set; }
        public Material Material { get; set; }
        public int Segments { get; set; } = 30;
    }
}

namespace Elvozo.Animation
{
    public interface IAnimationNode { }

    public class Visual3DAnimationNode : IAnimationNode
    {
        public Visual3DAnimationNode(Visual3D visual)
        {
            Visual = visual;
        }

        public Visual3D Visual { get; }
    }

    public class AnimationController
    {
        public List<IAnimationNode> AnimationNodes { get; } = new List<IAnimationNode>();
        public bool IsAnimating { get; private set; }

        public void StartAnimation() => IsAnimating = true;

        public void StopAnimation() => IsAnimating = false;
    }
}

namespace Elvozo.Assimp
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
