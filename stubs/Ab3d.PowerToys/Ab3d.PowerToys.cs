// Stand-in for Ab3d.PowerToys, AB4D's WPF 3D viewport helpers, which no package serves: the cameras,
// camera controllers, visuals and animation controller that the asset viewer and the 3D thumbnail
// renderer build. It keeps the settings it is given and walks model trees; it renders nothing (a camera
// gives no bitmap).
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;

namespace Ab3d
{
    /// <summary>
    /// Apart from the helpers that name objects through a weak table, walk model groups and find a
    /// box's centre, these types only keep the values set on them. In this stub, no camera,
    /// controller, view cube or visual draws anything, moves anything or responds to the mouse, as
    /// the Ab3d.PowerToys types do. The animation controller only switches IsAnimating and plays
    /// none of its nodes. ModelIterator combines transforms with the child's own transform first
    /// and the parents' after it, so the child's transform is applied before its parents'
    /// transforms.
    /// </summary>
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

namespace Ab3d.Utilities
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

namespace Ab3d.Common.Cameras
{
    public enum ShowCameraLightType
    {
        Never,
        Auto,
        Always,
    }
}

namespace Ab3d.Common.Models
{
    public enum LineCap
    {
        Flat,
        Round,
    }
}

namespace Ab3d.Cameras
{
    using Ab3d.Common.Cameras;

    public abstract class BaseCamera : FrameworkElement
    {
        public ShowCameraLightType ShowCameraLight { get; set; } = ShowCameraLightType.Auto;

        public System.Windows.Controls.Viewport3D TargetViewport3D { get; set; }

        /// <summary>
        /// Refresh does nothing in this stub, while in Ab3d.PowerToys it recomputes the camera and
        /// applies it to the target viewport.
        /// </summary>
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

namespace Ab3d.Controls
{
    using Ab3d.Cameras;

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

namespace Ab3d.Visuals
{
    using Ab3d.Common.Models;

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

namespace Ab3d.Animation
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
