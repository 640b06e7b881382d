/*
 * Renders 3D model files through Assimp into WPF-based still images and animation frame sequences,
 * and extracts mesh statistics into ModelData. Start checks the file, builds one off-screen
 * viewport, camera and converter per instance on first use, then calls Setup3DObjects for a single
 * snapshot or SetupAnimated3DObjects for a frame sequence. Both setup paths clear old models and
 * keep the wire grid, FitModelIntoView frames the camera, and RenderToBitmap captures the view.
 * Each load that yields meshes stores the file's statistics in a static cache, which GetModelData
 * reuses for the same file name. Stop and Dispose set volatile flags that the setup steps and the
 * frame loop poll.
 */
using Ab3d;
using Ab3d.Assimp;
using Prinotix.Proxy;
using System;
using System.IO;
using System.Linq;
using System.Drawing;
using System.Windows;
using System.Threading;
using System.Drawing.Imaging;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Windows.Threading;
using System.Windows.Media.Media3D;
using Ab3d.Utilities;
using Ab3d.Visuals;
using Assimp;
using Assimp.Unmanaged;
using Ab3d.Cameras;
using Ab3d.Animation;
using FreeImageAPI;
using Prinotix.Manager.AssetData;
using Ab3d.Common.Cameras;
using GeometryModel3D = System.Windows.Media.Media3D.GeometryModel3D;
using Material = System.Windows.Media.Media3D.Material;
using Color = System.Windows.Media.Color;
using Size = System.Drawing.Size;
using Image = System.Drawing.Image;

namespace Prinotix.Drawing
{
  public sealed partial class Render3D : IDisposable
  {
    #region Constructor
    /// <summary>
    /// Each value is passed as the integer antialiasing level to the camera's RenderToBitmap.
    /// GetImage uses Medium (2) and animation frames use Low (1).
    /// </summary>
    public enum Antialiasing
    {
      Low = 1,
      Medium = 0x2,
      High = 0x4
    }
    #endregion
    #region Properties and Fields - Non-Public
    #region Object
    /// <summary>
    /// GetModelData uses this delegate to call the string overload of GetData; Invoke runs it
    /// synchronously on the calling thread.
    /// </summary>
    private delegate ModelData GetModelDataDelegate(string argument);
    /// <summary>
    /// When set, Start returns false at once, so GetImage yields null and GetAnimation yields an
    /// empty list. The flag is static, so it applies to every instance.
    /// </summary>
    public static bool Disable3dInteractiveRendering { get; set; }

    /// <summary>
    /// If fileName matches, ignoring case, the file most recently loaded by any instance, the
    /// cached statistics are returned; otherwise the file is read again. A null or blank name gives
    /// an empty ModelData. Example: after GetImage("a.FBX"), GetModelData("a.fbx") returns the
    /// cached data without reading the disk.
    /// </summary>
    public static ModelData GetModelData(string fileName)
    {
      if (string.IsNullOrWhiteSpace(fileName)) return new ModelData();
      return string.IsNullOrWhiteSpace(lastScene.FileName) || !fileName.Equals(lastScene.FileName, StringComparison.OrdinalIgnoreCase) ?
        new GetModelDataDelegate(GetData).Invoke(fileName) :
        lastScene.ModelData;
    }
    /// <summary>
    /// Cache entry that pairs a file path with its computed statistics. It is held in the static
    /// lastScene field, so all instances share one entry and each new load overwrites it.
    /// </summary>
    private struct LastScene
    {
      public ModelData ModelData;
      public string FileName;
    }
    #region Model
    /// <summary>
    /// Stop sets this and each render clears it at the start; the frame loop and the setup methods
    /// check it to end early and report failure.
    /// </summary>
    private volatile bool _stop;
    /// <summary>
    /// Only Dispose sets this and nothing clears it, so setup on a disposed instance returns false
    /// at its checkpoints.
    /// </summary>
    private volatile bool _closing;
    private readonly object _lockObject = new object();
    /// <summary>
    /// A non-null value means Initialize has run (see IsInit). The viewport is then reused for
    /// later calls and only resized.
    /// </summary>
    private volatile Viewport3D _viewport3D;
    private TargetPositionCamera _targetCamera;
    private AssimpWpfConverter _assimpWpfConverter;
    private static LastScene lastScene;
    /// <summary>
    /// Gray level used for all three channels of the background brush in rendered images.
    /// </summary>
    private const int COLOR = 200;
    private AssimpAnimationController _assimpAnimationController;
    /// <summary>
    /// Length of the animated model's bounding-box diagonal at load time. Bone marker spheres get
    /// radius _startBounds / 70, so a diagonal of 700 gives radius 10.
    /// </summary>
    private double _startBounds;
    #endregion
    #endregion
    #endregion
    #region Properties - Public
    #region Public
    /// <summary>
    /// Prinotix.Drawing.Render3D represents the three-dimensional rendering object of prinotix.
    /// Object reading and displaying support formats: * .3ds;.3ds;.ac;.ac;.ase;.ase;.ask;.ask;.b3d;.b3d;
    /// .blend;.blend;.bvh;.bvh;.cob;.cob;.csm;.csm;.dae;.dae;.dxf;.dxf;.fbx;.
    /// fbx;.lwo;.lwo;.lws;.lws;.lxo;.lxo;.ms3d;.ms3d;.mdl;.mdl;.nff;.nff;.obj;.
    /// obj;.pk3;.pk3;.stl;.stl;.ter;.ter;.x;.x
    /// Not supported: * .csm
    /// </summary>
    public Render3D()
    {
    }
    /// <summary>
    /// Get a snapshot of a 3D scene.
    /// Output: GIF images or bmp
    /// </summary>
    /// <param name="fileName">3d scene file name</param>
    /// <param name="desiredSize">Image size</param>
    /// <returns>Frame sequence</returns>
    [HandleProcessCorruptedStateExceptions]
    public Image GetImage(string fileName, Size desiredSize)
    {
      // The single-image path ignores the frame count; this variable only satisfies Start's ref
      // parameter.
      double numFrames = 1;
      _stop = false;
      try
      {
        // Renders with Medium antialiasing. Only InvalidOperationException is caught here; other
        // exceptions reach the caller.
        return !Start(fileName, desiredSize, ref numFrames, null) ? null : RenderToBitmap(_targetCamera, desiredSize, Antialiasing.Medium);
      }
      catch (InvalidOperationException ex)
      {
        Logging.Instance.Error(ex);
        return null;
      }
    }
    /// <summary>
    ///     Gets frame sequence animations.
    /// </summary>
    /// <param name="fileName">3d scene file name.</param>
    /// <param name="desiredSize">Image size.</param>
    /// <param name="numFrames">Frame number</param>
    /// <param name="framesPerSecond">with per frame</param>
    /// <returns>Frame sequence</returns>
    public List<Image> GetAnimation(string fileName, Size desiredSize, ref double numFrames, out double framesPerSecond, double firstFrame = 0.0)
    {
      List<Image> images = new List<Image>();
      _stop = false;
      framesPerSecond = 0;
      // On failure the list may still hold frames rendered before a stop, or it may be empty.
      if (!Start(fileName, desiredSize, ref numFrames, images, firstFrame, true)) return images;
      // SetupAnimated3DObjects has already capped numFrames through the ref chain, so this repeats
      // its rate calculation with the final count. Example: frames 0..100 at 30 fps sampled into
      // 25 images gives 30 / (100 / 25) = 7.5 fps for playback.
      double lastFrame = _assimpAnimationController.LastFrameNumber - _assimpAnimationController.FirstFrameNumber;
      framesPerSecond = _assimpAnimationController.FramesPerSecond / (lastFrame / numFrames);
      return images;
    }
    /// <summary>
    /// Dispose
    /// </summary>
    public void Dispose()
    {
      // _closing is set before Stop, so a load running on another thread bails out at its next
      // checkpoint instead of continuing with nulled fields.
      _closing = true;
      Stop();
      _assimpWpfConverter = null;
      _viewport3D = null;
      _targetCamera = null;
      _assimpAnimationController = null;
      // Drops all RenderFrame subscribers so the instance no longer holds references to them.
      RenderFrame = null;
      GC.Collect();
    }
    /// <summary>
    /// Stop
    /// </summary>
    public void Stop()
    {
      _stop = true;
    }
    #endregion
    #region Public Static
    public static event EventHandler<Read3dSceneEventArgs> Read3dSceneData;
    #endregion
    #region Public Event
    public event EventHandler<RenderFrameEventArgs> RenderFrame;
    #endregion
    #endregion
    #region Method
    /// <summary>
    /// Start
    /// </summary>
    /// <param name="fileName">File path.</param>
    /// <param name="desiredSize">Image size.</param>
    /// <param name="numFrames">Frame number</param>
    /// <param name="images">images</param>
    /// <param name="firstFrame">firstFrame</param>
    /// <param name="animate">Used to transition states.</param>
    /// <returns>Is it successful?</returns>
    private bool Start(string fileName, Size desiredSize, ref double numFrames, List<Image> images, double firstFrame = 0.0, bool animate = false)
    {
      if (Disable3dInteractiveRendering) return false;
      if (string.IsNullOrEmpty(fileName)) return false;
      string filter = Path.GetExtension(fileName);
      // .csm is rejected explicitly, even if the Assimp library reports it as supported.
      if (!AssimpLibrary.Instance.IsExtensionSupported(filter) || filter.Equals(".csm", StringComparison.OrdinalIgnoreCase)) return false;
      if (!File.Exists(fileName)) return false;
      // The first call builds the viewport at the requested size. Later calls only resize it, and
      // ignore differences of one pixel or less.
      if (!IsInit) Initialize(desiredSize);
      else
      {
        if (Math.Abs(_viewport3D.Width - desiredSize.Width) > 1)
          _viewport3D.Width = desiredSize.Width;
        if (Math.Abs(_viewport3D.Height - desiredSize.Height) > 1)
          _viewport3D.Height = desiredSize.Height;
      }
      _stop = false;
      bool ret = false;
      try
      {
        // Exceptions from either setup path are logged and swallowed, leaving ret false, so the
        // caller just sees a failure.
        if (animate) ret = SetupAnimated3DObjects(fileName, _viewport3D, ref numFrames, images, firstFrame);
        else ret = Setup3DObjects(fileName, _viewport3D, _targetCamera);
      }
      catch (AssimpException ex)
      {
        GC.Collect();
        // Wraps the Assimp error so the log entry carries its message and stack trace in one
        // exception.
        Exception nex = new Exception(ex.Message + Environment.NewLine + ex.StackTrace);
        Logging.Instance.Error(nex);
      }
      catch (Exception ex)
      {
        GC.Collect();
        Logging.Instance.Error(ex);
      }
      if (!ret)
      {
        GC.Collect();
        return false;
      }
      return true;
    }

    /// <summary>
    /// Initialization is keyed on the viewport because Initialize assigns it together with the
    /// camera and the converter.
    /// </summary>
    private bool IsInit => _viewport3D != null;

    private void Initialize(Size desiredSize)
    {
      // IsInit is checked before the lock is taken; the lock then covers building the three
      // objects and swapping them into the fields with Interlocked.Exchange.
      if (IsInit)
        return;
      Monitor.Enter(_lockObject);
      SetUpWpf3D(out var viewport, out var camera, desiredSize);
      var assimpWpfConverter = new AssimpWpfConverter();
      Interlocked.Exchange(ref _viewport3D, viewport);
      Interlocked.Exchange(ref _targetCamera, camera);
      Interlocked.Exchange(ref _assimpWpfConverter, assimpWpfConverter);
      Monitor.Exit(_lockObject);
    }

    /// <summary>
    /// Builds a viewport of the requested size containing a 1000 by 1000 gray grid with 20 cells
    /// each way, plus a camera 1300 units from the origin with heading 30 and attitude -20. The
    /// camera light is always on, so models are lit without scene lights. FitModelIntoView later
    /// resizes both the grid and the camera distance to each loaded model.
    /// </summary>
    private static void SetUpWpf3D(out Viewport3D viewport, out TargetPositionCamera camera, Size desiredSize)
    {
      viewport = new Viewport3D {Width = desiredSize.Width, Height = desiredSize.Height};

      WireGridVisual3D wireGridVisual = new WireGridVisual3D
      {
        Size = new System.Windows.Size(1000, 1000.0),
        HeightCellsCount = 20,
        WidthCellsCount = 20,
        LineThickness = 0.25,
        LineColor = Color.FromRgb(150, 150, 150)
      };
      viewport.Children.Add(wireGridVisual);

      camera = new TargetPositionCamera
      {
        TargetPosition = new Point3D(0, 0, 0),
        Distance = 1300,
        Heading = 30,
        Attitude = -20,
        ShowCameraLight = ShowCameraLightType.Always,
        TargetViewport3D = viewport
      };
    }
    #region Model Import
    /// <summary>
    /// The attribute lets AccessViolationException from native Assimp code reach the catch below on
    /// .NET Framework. There it is rethrown as an ordinary Exception, which Start logs.
    /// </summary>
    [HandleProcessCorruptedStateExceptions]
    private bool Setup3DObjects(string fileName, Viewport3D viewport, TargetPositionCamera camera)
    {
      using (AssimpWpfImporter importer = new AssimpWpfImporter())
      {
        try
        {
          if (viewport == null) return false;
          WireGridVisual3D wireGrid = null;
          // The loop runs backward so that removing a child does not shift the indices still to be
          // visited. The grid is kept for reuse; every other ModelVisual3D from a previous load is
          // removed.
          for (int i = viewport.Children.Count - 1; i >= 0; i--)
          {
            Visual3D visual3D = viewport.Children[i];
            if (visual3D is WireGridVisual3D WireGridVisual3D)
            {
              wireGrid = WireGridVisual3D;
            }
            else if (visual3D is ModelVisual3D)
            {
              viewport.Children.Remove(visual3D);
            }
          }
          Assimp.Scene scene = importer.ReadFileToAssimpScene(fileName);
          // Subscribers receive the raw scene as sender, even when it has no meshes and the load
          // then fails.
          if (Read3dSceneData != null && scene != null)
          {
            Read3dSceneEventArgs eventArgs = new Read3dSceneEventArgs(scene, fileName);
            Read3dSceneData(scene, eventArgs);
          }
          if (scene == null || !scene.HasMeshes) return false;
          // _closing is checked before and after computing statistics, so Dispose can end the load
          // between these steps.
          if (_closing) return false;
          lastScene = new LastScene()
          {
            FileName = fileName,
            ModelData = GetData(scene, fileName)
          };
          if (_closing) return false;
          // Textures are resolved relative to the model's folder through TextureResolver, which
          // returns a JPEG stream or null.
          Model3D model3D = _assimpWpfConverter.ConvertAssimpModel(scene, Path.GetDirectoryName(fileName),
            file => TextureResolver.ResolveResource(file, Path.GetDirectoryName(fileName)));
          // In auto mode, materials are whitened only if the model has fewer than two distinct
          // materials.
          SetMaterial(model3D, true);
          ModelVisual3D visual = model3D.CreateModelVisual3D();
          // Attach Dispatcher_UnhandledException
          if (visual.Dispatcher != null)
            visual.Dispatcher.UnhandledException += Dispatcher_UnhandledException;

          viewport.Children.Add(visual);
          // Removing the handler before adding it keeps it subscribed once on the viewport's
          // dispatcher across repeated loads.
          if (viewport?.Dispatcher != null)
          {
            // Detach Dispatcher_UnhandledException if was attached
            viewport.Dispatcher.UnhandledException -= Dispatcher_UnhandledException;
            viewport.Dispatcher.UnhandledException += Dispatcher_UnhandledException;
          }
          // Sizes the camera distance and the grid to this model's bounds.
          FitModelIntoView(model3D, camera, wireGrid);
        }
        catch (AccessViolationException ex)
        {
          // Rethrown as a plain Exception so the general catch in Start logs it.
          throw new Exception(ex.Message);
        }
        return true;
      }
    }

    /// <summary>
    /// Logs exceptions raised on the dispatcher of the viewport or model visual as fatal. It does
    /// not mark them handled, so default dispatcher handling still follows.
    /// </summary>
    private void Dispatcher_UnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
    {
      Logging.Instance.Fatal(e.Exception);
    }

    /// <summary>
    /// Loads the file with a new converter, adds the model and a lighting rig to the shared
    /// viewport, builds the animation controller, then samples frames. Unlike Setup3DObjects, it
    /// leaves materials as imported, does not raise Read3dSceneData, and expects the viewport to be
    /// non-null.
    /// </summary>
    [HandleProcessCorruptedStateExceptions]
    private bool SetupAnimated3DObjects(string fileName, Viewport3D viewport, ref double numFrames, List<Image> images, double firstFrame = 0.0)
    {
      using (AssimpWpfImporter importer = new AssimpWpfImporter())
      {
        try
        {
          WireGridVisual3D wireGrid = null;
          for (int i = viewport.Children.Count - 1; i >= 0; i--)
          {
            Visual3D visual3D = viewport.Children[i];
            if (visual3D is WireGridVisual3D WireGridVisual3D)
            {
              wireGrid = WireGridVisual3D;
            }
            else if (visual3D is ModelVisual3D)
            {
              viewport.Children.Remove(visual3D);
            }
          }
          Assimp.Scene scene = importer.ReadFileToAssimpScene(fileName);
          if (scene == null || !scene.HasMeshes) return false;
          AssimpWpfConverter converter = new AssimpWpfConverter();
          Model3D model3D = converter.ConvertAssimpModel(scene, Path.GetDirectoryName(fileName), file => TextureResolver.ResolveResource(file, Path.GetDirectoryName(fileName)));
          ModelVisual3D visual = model3D.CreateModelVisual3D();
          lastScene = new LastScene()
          {
            FileName = fileName,
            ModelData = GetData(scene, fileName)
          };
          _viewport3D.Children.Add(visual);
          Rect3D bounds = model3D.Bounds;
          // Bounding-box diagonal, later used to size the bone markers.
          _startBounds = Math.Sqrt(bounds.SizeX * bounds.SizeX +
                                    bounds.SizeY * bounds.SizeY +
                                      bounds.SizeZ * bounds.SizeZ);
          AnimateScene(visual, scene, converter);
          if (_stop) return false;
          if (_closing) return false;
          double totalFrame = _assimpAnimationController.LastFrameNumber - _assimpAnimationController.FirstFrameNumber;
          // Caps the count at the animation's frame span, so step is never below one frame.
          // Example: a span of 100 with 200 requested gives 100 frames and step 1.
          numFrames = numFrames <= totalFrame ? numFrames : totalFrame;
          // Times per frame
          double step = totalFrame / numFrames;
          double framesPerSecond = _assimpAnimationController.FramesPerSecond / (totalFrame / numFrames);
          // Frames render at the viewport's current size, which Start set from the caller's size.
          Size desiredSize = new Size((int)_viewport3D.Width, (int)_viewport3D.Height);
          RenderFrames(fileName, numFrames, images, firstFrame, step, model3D, wireGrid, visual, desiredSize, framesPerSecond);
          if (_stop) return false;
          if (_closing) return false;
        }
        catch (AccessViolationException ex)
        {
          throw new Exception(ex.Message);
        }
        return true;
      }
    }

    /// <summary>
    /// With auto false, every material is whitened. With auto true, distinct materials are
    /// collected first, where the same reference or equality by equ counts as one. The model is
    /// then whitened only when fewer than two remain. Example: a model with one red DiffuseMaterial
    /// turns white, while a red and blue model keeps its colors.
    /// </summary>
    private static void SetMaterial(Model3D rootModel3D, bool auto = false)
    {
      if (rootModel3D == null) return;
      bool mark = true;
      List<Material> materials = new List<Material>();
      if (auto)
      {
        mark = false;
        ModelIterator.IterateGeometryModel3DObjects(rootModel3D, null,
            (model3D, transform3D) =>
            {
              if (model3D?.Material == null) return;
              if (!materials.Contains(model3D?.Material) &&
                  !materials.Any(mat => equ(mat, model3D.Material)))
              {
                materials.Add(model3D.Material);
              }
            });
        if (materials.Count < 2)
        {
          mark = true;
        }
      }
      if (!mark) return;
      DiffuseMaterial diffuseMaterial = new DiffuseMaterial(new SolidColorBrush(System.Windows.Media.Colors.White))
      {
        AmbientColor = System.Windows.Media.Colors.White,
        Brush = new SolidColorBrush(System.Windows.Media.Colors.White)
      };
      ModelIterator.IterateGeometryModel3DObjects(rootModel3D, null,
          (model3D, transform3D) =>
          {
            if (model3D == null) return;
            // Meshes without a material get one shared white DiffuseMaterial.
            if (model3D.Material == null)
            {
              model3D.Material = diffuseMaterial;
              return;
            }
            // Non-diffuse materials, such as material groups, are left unchanged.
            if (!(model3D.Material is DiffuseMaterial diffuseMateria)) return;
            diffuseMateria.Color = System.Windows.Media.Colors.White;
            diffuseMateria.Brush = new SolidColorBrush(System.Windows.Media.Colors.White);
          });
    }

    #region Animation
    /// <summary>
    /// Steps the animation from firstFrame toward LastFrameNumber by step, rendering each pose.
    /// Example: frames 0..100 with step 4 renders frames 0, 4, ..., 96, which is 25 images.
    /// Progress is reported as a percentage of numFrames, and framesPerSecond is passed through to
    /// subscribers.
    /// </summary>
    private void RenderFrames(string fileName, double numFrames, List<Image> images,
                              double firstFrame, double step, Model3D model,
                              WireGridVisual3D wireGrid, ModelVisual3D visual,
                              Size desiredSize, double framesPerSecond)
    {
      int count = 0;
      firstFrame = Math.Max(_assimpAnimationController.FirstFrameNumber, firstFrame);
      // A start beyond the last frame falls back to the first frame instead of producing no
      // images.
      if (firstFrame > _assimpAnimationController.LastFrameNumber) firstFrame = _assimpAnimationController.FirstFrameNumber;
      for (double i = firstFrame; i < _assimpAnimationController.LastFrameNumber; i += step)
      {
        if (_stop) break;
        _assimpAnimationController.GoToFrame(i);
        // Camera distance and grid are set only while images is empty, which for GetAnimation's
        // new list means the first frame. UpdateAnimationUI still moves the camera target on every
        // frame.
        if (images.Count == 0)
        {
          FitModelIntoView(model, _targetCamera, wireGrid);
        }
        UpdateBoneMarkersAndUI(visual);
        Image image = RenderToBitmap(_targetCamera, desiredSize, Antialiasing.Low);
        if (image != null)
        {
          images.Add(image);
          if (RenderFrame != null)
          {
            count++;
            // count includes only frames delivered to subscribers. Example: the 5th of 20 frames
            // reports 25.
            double progress = 100.0 * count / (int)numFrames;
            RenderFrameEventArgs e = new RenderFrameEventArgs(fileName, image, progress, framesPerSecond);
            RenderFrame?.Invoke(this, e);
          }
        }
      }
    }

    /// <summary>
    /// Adds a dark-toned lighting rig to the viewport and creates the Assimp animation controller.
    /// AutoReverse and AutoRepeat are off, so poses change only through GoToFrame.
    /// </summary>
    private void AnimateScene(Visual3D visual, Assimp.Scene scene, AssimpWpfConverter converter)
    {
      LightingRigVisual3D lightingRig = new LightingRigVisual3D
      {
        AmbientLightColor = System.Windows.Media.Colors.DarkBlue,
        KeyLightColor = System.Windows.Media.Colors.DarkSlateGray,
        FillLightColor = System.Windows.Media.Colors.DarkSlateGray,
        BackLightColor = System.Windows.Media.Colors.DarkSlateGray
      };
      lightingRig.SetKeyLightDirection(120, 160);
      _viewport3D.Children.Add(lightingRig);

      _assimpAnimationController = new AssimpAnimationController(scene, converter);
      AnimationController animationController1 = new AnimationController();
      _assimpAnimationController.AutoReverse = false;
      _assimpAnimationController.AutoRepeat = false;
      Visual3DAnimationNode animationNode = new Visual3DAnimationNode(visual);
      animationController1.AnimationNodes.Add(animationNode);
    }

    // Create child markers that show the position of the SkeletonNode in 3D space.
    private void UpdateBoneMarkersAndUI(ModelVisual3D visual)
    {
      // The first call creates one sphere per non-root skeleton node as children of the model
      // visual; later calls move those same spheres, matched by traversal order. visual.Children
      // must therefore hold exactly the markers created earlier, in the same order. BeginInit and
      // EndInit batch the changes.
      if (_assimpAnimationController == null) return;
      UpdateAnimationUI();
      if (!_assimpAnimationController.HasSkeletalAnimation) return;
      _viewport3D.BeginInit();
      if (visual.Children.Count == 0)
      {
        // Example: a model diagonal of 140 gives marker spheres of radius 2.
        double radius = _startBounds / 70;
        DiffuseMaterial material = new DiffuseMaterial(new SolidColorBrush(Color.FromRgb(115, 191, 227)));
        foreach (Skeleton skeleton in _assimpAnimationController.Skeletons)
          AddBoneMarkers(visual, skeleton.RootSkeletonNode, radius, new MatrixTransform3D(skeleton.RootSkeletonNodeMatrix), material);
      }
      else
      {
        int index = 0;
        foreach (Skeleton skeleton in _assimpAnimationController.Skeletons)
          UpdateBoneMarkers(visual, skeleton.RootSkeletonNode, ref index, new MatrixTransform3D(skeleton.RootSkeletonNodeMatrix));
      }
      _viewport3D.EndInit();
    }

    /// <summary>
    /// Walks the skeleton depth-first in the same order as AddBoneMarkers. index advances only for
    /// nodes that have a parent, which are the nodes that received a sphere, so the root is
    /// skipped.
    /// </summary>
    private void UpdateBoneMarkers(ModelVisual3D visual, SkeletonNode bone, ref int index, Transform3D globalTransform)
    {
      if (bone.Parent != null)
      {
        // The translation part of the node's world matrix gives the bone position; the skeleton's
        // root matrix is applied as the sphere's transform.
        Matrix3D worldMatrix = bone.CurrentWorldMatrix;
        if (visual.Children[index] is SphereVisual3D sphereVisual3D)
        {
          sphereVisual3D.CenterPosition = new Point3D(worldMatrix.OffsetX, worldMatrix.OffsetY, worldMatrix.OffsetZ);
          sphereVisual3D.Transform = globalTransform;
        }
        index++;
      }

      foreach (SkeletonNode child in bone.Children)
        UpdateBoneMarkers(visual, child, ref index, globalTransform);
    }

    /// <summary>
    /// Recursively adds a low-poly sphere at each bone position, skipping the root node because it
    /// has no parent.
    /// </summary>
    private void AddBoneMarkers(ModelVisual3D visual, SkeletonNode bone, double radius, Transform3D globalTransform, DiffuseMaterial material)
    {
      if (bone.Parent != null)
      {
        Matrix3D worldMatrix = bone.CurrentWorldMatrix;
        SphereVisual3D sphereVisual3D = new SphereVisual3D()
        {
          Radius = radius,
          CenterPosition = new Point3D(worldMatrix.OffsetX, worldMatrix.OffsetY, worldMatrix.OffsetZ),
          Transform = globalTransform,
          Material = material,
          Segments = 3 //Count of split line
        };
        visual.Children.Add(sphereVisual3D);
      }

      foreach (SkeletonNode child in bone.Children)
        AddBoneMarkers(visual, child, radius, globalTransform, material);
    }

    /// <summary>
    /// Moves the camera target to the current position of the first skeleton's root, so an
    /// animation that moves its root stays centered. Does nothing when there is no skeleton or root
    /// node.
    /// </summary>
    private void UpdateAnimationUI()
    {
      if (_assimpAnimationController == null) return;
      if (_assimpAnimationController.Skeletons.Count < 1) return;
      SkeletonNode rootSkeletonNode = _assimpAnimationController.Skeletons[0].RootSkeletonNode;
      if (rootSkeletonNode == null) return;
      Matrix3D finalMatrix = rootSkeletonNode.FinalMatrix;
      Point3D position = new Point3D(finalMatrix.OffsetX, finalMatrix.OffsetY, finalMatrix.OffsetZ);
      _targetCamera.TargetPosition = position;
    }
    #endregion
    #endregion
    #region Other
    #region Camera
    /// <summary>
    /// Uses the bounding-box diagonal d: the camera targets the center from 1.5*d, and the grid
    /// becomes 4*d square at the bottom of the bounds. Example: a 300 by 400 by 0 box gives d =
    /// 500, camera distance 750 and grid size 2000. Grid line thickness is 0.5 when d exceeds 250
    /// and 2d/50 when d is under 25 (d = 10 gives 0.4); between those values the current thickness
    /// is kept.
    /// </summary>
    private void FitModelIntoView(Model3D model3D, TargetPositionCamera camera, WireGridVisual3D wireGrid)
    {
      Rect3D bounds = model3D.Bounds;
      Point3D modelCenter = bounds.GetCenterPosition();
      double distance = Math.Sqrt(bounds.SizeX * bounds.SizeX +
                            bounds.SizeY * bounds.SizeY +
                              bounds.SizeZ * bounds.SizeZ);
      camera.TargetPosition = modelCenter;
      camera.Distance = distance * 1.5;
      // bounds.Y is the minimum Y, so the grid lies under the model rather than through its
      // middle.
      modelCenter.Y = bounds.Y;
      if (wireGrid != null)
      {
        wireGrid.Size = new System.Windows.Size(distance * 4, distance * 4);
        wireGrid.CenterPosition = modelCenter;
        if (distance * 2 > 500)
        {
          wireGrid.LineThickness = 0.5;
        }
        else
        {
          double lt = distance * 2 / 50;
          if (lt < 1) wireGrid.LineThickness = lt;
        }
      }
    }
    #endregion
    #region Render
    /// <summary>
    /// Turns texture names from a model into image streams for the Assimp conversion.
    /// CheckTextureFileName locates the file, FreeImage decodes it, and the result is returned as a
    /// JPEG in a MemoryStream positioned at the start, which the caller then owns. Returns null
    /// when the file is not found or any step fails.
    /// </summary>
    public static class TextureResolver
    {
      public static Stream ResolveResource(string file, string directory)
      {
        string _file = CheckTextureFileName(file, directory);
        if (string.IsNullOrWhiteSpace(_file)) return null;
        try
        {
          FreeImageBitmap fbitmap;
          // TGA files are opened with an explicit format; other files rely on format detection.
          if (_file.EndsWith(".tga", StringComparison.OrdinalIgnoreCase))
            fbitmap = new FreeImageBitmap(_file, FREE_IMAGE_FORMAT.FIF_TARGA);
          else fbitmap = new FreeImageBitmap(_file, true);
          if (fbitmap == null) return null;
          Bitmap bitmap = null;
          // Non-standard pixel types, such as high-bit-depth images, are converted to a standard
          // bitmap before export. If the conversion fails, the texture is dropped.
          if (fbitmap.ImageType == FREE_IMAGE_TYPE.FIT_BITMAP)
          {
            bitmap = fbitmap.ToBitmap();
          }
          else if (fbitmap.ConvertType(FREE_IMAGE_TYPE.FIT_BITMAP, true))
          {
            bitmap = fbitmap.ToBitmap();
          }
          fbitmap.Dispose();
          fbitmap = null;
          if (bitmap == null) return null;
          MemoryStream stream = new MemoryStream();
          bitmap.Save(stream, ImageFormat.Jpeg);
          stream.Position = 0;
          bitmap.Dispose();
          return stream;
        }
        catch
        {
          return null;
        }

      }
      /// <summary>
      /// A relative name is combined with the model folder and accepted if it stays inside that
      /// folder and exists. An absolute name is accepted if it lies inside the folder and exists.
      /// Otherwise the bare file name is searched in the first 50 immediate subdirectories of the
      /// model folder, or of the absolute name's folder when that folder is inside it. Example:
      /// "tex/a.png" under C:\m tries C:\m\tex\a.png, then C:\m\&lt;sub&gt;\a.png.
      /// </summary>
      private static string CheckTextureFileName(string textureFileName, string directory)
      {
        // Names without an extension are rejected before any disk access.
        if (string.IsNullOrEmpty(Path.GetExtension(textureFileName))) return null;
        try
        {
          string baseDir = Path.GetFullPath(string.IsNullOrEmpty(directory) ? Directory.GetCurrentDirectory() : directory);
          string dir = null;
          if (!Path.IsPathRooted(textureFileName))
          {
            // GetFullPath normalizes ".." segments, so a name like "..\x.png" resolves outside the
            // folder and fails the containment test.
            textureFileName = Path.GetFullPath(new Uri(Path.Combine(baseDir, textureFileName)).LocalPath);
            if (IsInsideDirectory(textureFileName, baseDir) && File.Exists(textureFileName)) return textureFileName;
          }
          else
          {
            string fullName = Path.GetFullPath(textureFileName);
            if (IsInsideDirectory(fullName, baseDir))
            {
              if (File.Exists(fullName)) return fullName;
              dir = Path.GetDirectoryName(fullName);
            }
          }
          if (dir == null || !Directory.Exists(dir)) dir = baseDir;
          if (!Directory.Exists(dir)) return null;
          string fileName = Path.GetFileName(textureFileName);
          if (string.IsNullOrEmpty(fileName)) return null;
          string[] dirs = Directory.GetDirectories(dir);
          // The fallback search covers at most 50 subdirectories, in the order
          // Directory.GetDirectories returns them.
          int length = Math.Min(50, dirs.Length);
          for (int i = 0; i < length; i++)
          {
            string fileFullName = Path.Combine(dirs[i], fileName);
            if (File.Exists(fileFullName)) return fileFullName;
          }
          return null;
        }
        catch
        {
          return null;
        }
      }

      /// <summary>
      /// A separator is appended so that a sibling such as C:\models2 does not match the base
      /// C:\models. The comparison ignores case.
      /// </summary>
      private static bool IsInsideDirectory(string path, string baseDir)
      {
        string root = baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()) ? baseDir : baseDir + Path.DirectorySeparatorChar;
        return path.StartsWith(root, StringComparison.OrdinalIgnoreCase);
      }
    }

    /// <summary>
    /// Draw an image based on the scene and camera control.
    /// </summary>
    /// <param name="camera">camera</param>
    /// <param name="desiredSize">Image size.</param>
    /// <param name="antialiasing">Anti-aliasing.</param>
    /// <returns>原位图像</returns>
    [HandleProcessCorruptedStateExceptions]
    private static Image RenderToBitmap(BaseCamera camera, Size desiredSize, Antialiasing antialiasing = Antialiasing.Medium)
    {
      // Renders through the camera at the requested size onto a gray background at 96 dpi. The
      // result is round-tripped through PNG into a new Bitmap, so the returned Image does not
      // depend on the disposed stream. Any exception yields null.
      if (camera == null) return null;
      Image image = null;
      try
      {
        // Refresh applies pending camera changes before the capture.
        camera.Refresh();
        var brush = new SolidColorBrush(Color.FromRgb(COLOR, COLOR, COLOR));
        BitmapSource bitmapSource = camera.RenderToBitmap(desiredSize.Width, desiredSize.Height, (int)antialiasing, brush, 96);
        if (bitmapSource != null)
        {
          using (MemoryStream ms = new MemoryStream())
          {
            var encoder = new PngBitmapEncoder { Frames = { BitmapFrame.Create(bitmapSource) } };
            encoder.Save(ms);
            using (Image decoded = Image.FromStream(ms))
              image = new Bitmap(decoded);
          }
          bitmapSource = null;
        }
      }
      catch (Exception)
      {
        // ignored
      }
      return image;
    }
    #endregion
    /// <summary>
    /// Two materials are equal when they are the same object, or when both are DiffuseMaterial with
    /// matching Color and AmbientColor. Brushes are not compared.
    /// </summary>
    internal static bool equ(Material mat1, Material mat2)
    {
      if (mat1 == mat2) return true;
      return mat1 is DiffuseMaterial dif1 && mat2 is DiffuseMaterial dif2
                && dif1.Color == dif2.Color && dif1.AmbientColor == dif2.AmbientColor;
    }

    /// <summary>
    /// Converting Assimp scene to ModelData.
    /// </summary>
    /// <param name="scene">Scenes to be parsed.</param>
    /// <param name="fileName">File name.</param>
    /// <returns>3D file model data.</returns>
    private static ModelData GetData(Assimp.Scene scene, string fileName)
    {
      // Sums faces and vertices over all meshes. Duration is the longest animation's ticks divided
      // by its ticks per second (0 when the rate is not positive), truncated to whole seconds.
      // Example: 250 ticks at 100 ticks per second gives 2.5, stored as 2. Errors are logged and
      // yield an empty ModelData.
      if (scene == null) return new ModelData();
      try
      {
        int faceCount = 0;
        int verticesCount = 0;
        foreach (Assimp.Mesh mesh in scene.Meshes)
        {
          faceCount += mesh.FaceCount;
          verticesCount += mesh.VertexCount;
        }
        double durationInSeconds = 0;
        foreach (Assimp.Animation animation in scene.Animations)
        {
          double d = animation.TicksPerSecond > 0 ? animation.DurationInTicks / animation.TicksPerSecond : 0;
          if (d > durationInSeconds)
            durationInSeconds = d;
        }
        var ret = new ModelData
        {
          Extension = Path.GetExtension(fileName),
          Objects = scene.MeshCount,
          Faces = faceCount,
          Vertices = verticesCount,
          DurationInSeconds = (int)durationInSeconds,
          HasMaterials = scene.HasMaterials,
          HasTextures = scene.HasTextures,
          Lights = scene.LightCount,
          Cameras = scene.CameraCount
        };
        return ret;
      }
      catch (Exception ex)
      {
        Logging.Instance.Error(ex, fileName);
      }
      return new ModelData();
    }

    [HandleProcessCorruptedStateExceptions]
    private static ModelData GetData(string fileName)
    {
      // Repeats Start's file checks except the .csm exclusion. Each failure returns an empty
      // ModelData rather than null.
      if (string.IsNullOrEmpty(fileName)) return new ModelData();
      string filter = Path.GetExtension(fileName);
      if (!AssimpLibrary.Instance.IsExtensionSupported(filter)) return new ModelData();
      if (!File.Exists(fileName)) return new ModelData();
      using (AssimpWpfImporter importer = new AssimpWpfImporter())
      {
        try
        {
          return GetData(importer.ReadFileToAssimpScene(fileName), fileName);
        }
        catch (AssimpException ex)
        {
          Logging.Instance.Error(ex, fileName);
        }
        catch (Exception ex)
        {
          Logging.Instance.Error(ex, fileName);
        }
        finally
        {
          // Collection runs after every read, whether or not it succeeded.
          GC.Collect();
        }
      }
      return new ModelData();
    }

    #endregion
    #endregion
  }
}
