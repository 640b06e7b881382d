// Stand-in for 3ds Max's Autodesk.Max assembly: GlobalInterface.Instance and the core interface,
// with only the members the plug-in calls. Queries answer from the stand-in's scene
// (Animatables.cs) or from HostSettings; nothing is rendered.
using System;
using System.IO;

namespace Autodesk.Max
{
    public static class GlobalInterface
    {
        public static IGlobal Instance { get; } = new Global();
    }

    public interface IGlobal
    {
        IInterface14 COREInterface { get; }
        IInterface14 COREInterface10 { get; }
        IInterface14 COREInterface13 { get; }
        IInterface14 UtilGetCOREInterface { get; }
        IInterface9 UtilGetCOREInterface9();
        IInterface13 UtilGetCOREInterface13();
        AnimatableStatics Animatable { get; }
        BitmapInfoFactory BitmapInfo { get; }
        BitmapManager TheManager { get; }
        ColorFactory BMM_Color_fl { get; }
        GammaManager GammaMgr { get; }
        IntervalFactory Interval { get; }
        ClassIdFactory Class_ID { get; }
        ClassDirectoryStatics ClassDirectory { get; }
        MtlBaseLibFactory MtlBaseLib { get; }
        IBitmapTex NewDefaultBitmapTex { get; }
        PathConfigStatics IPathConfigMgr { get; }
        bool IsTex(IAnimatable animatable);
        bool IsMtlBase(IAnimatable animatable);
        bool AreMtlAndRendererCompatible(IClassDesc mtlClass, IClassDesc rendererClass);
        string BMMGetBitmapTypeDescription(int type, uint flags);
    }

    public interface IInterface : IDisposable
    {
        bool MEditRendererLocked { get; }
        IMtlBaseLib MaterialLibrary { get; }
        IMtlBaseLib SceneMtls { get; }
        /// <summary>Sets quiet mode and gives the mode it had before.</summary>
        bool SetQuietMode(bool onOff);
        IRenderer GetProductionRenderer(bool createIfMissing);
        IRenderer GetMEditRenderer(bool createIfMissing);
    }

    public interface IInterface9 : IInterface
    {
        int LoadMaterialLib(string file, IMtlBaseLib library);
        int SaveMaterialLib(string file, IMtlBaseLib library);
    }

    public interface IInterface10 : IInterface9
    {
        bool CanImportBitmap(string extension);
    }

    public interface IInterface13 : IInterface10
    {
        bool IsMtlDlgShowing { get; }
        int MtlDlgMode { get; }
        IAnimatable CreateInstance(SClass_ID superClassId, IClass_ID classId);
        bool CloseMtlDlg(int mode);
        void OpenMtlDlg(int mode);
    }

    public interface IInterface14 : IInterface13
    {
    }

    public sealed class AnimatableStatics
    {
        public IAnimatable GetAnimByHandle(UIntPtr handle) => Scene.Find((ulong)handle);

        public UIntPtr GetHandleByAnim(IAnimatable animatable) => (UIntPtr)((animatable as Animatable)?.Handle ?? 0);
    }

    public sealed class BitmapInfoFactory
    {
        public IBitmapInfo Create() => new BitmapInfo();
    }

    public sealed class BitmapManager
    {
        public IBitmap Create(IBitmapInfo bi) => MaxBitmap.Create(bi);

        /// <summary>
        /// Nothing is released here, and the call only reports 1 for a non-null bitmap; 3ds Max's
        /// bitmap manager deletes the bitmap it is given.
        /// </summary>
        public int DelBitmap(IBitmap bitmap) => bitmap == null ? 0 : 1;
    }

    public sealed class ColorFactory
    {
        public IBMM_Color_fl Create(float r, float g, float b, float a) => new Color_fl { R = r, G = g, B = b, A = a };
    }

    /// <summary>Gamma correction is on when the settings name a FileInGamma.</summary>
    public sealed class GammaManager
    {
        public bool IsEnabled => HostSettings.Get("FileInGamma") != null;

        public float FileInGamma => float.TryParse(HostSettings.Get("FileInGamma"), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var gamma) ? gamma : 1f;
    }

    public sealed class IntervalFactory
    {
        public IInterval Create(int start, int end) => new Interval(start, end);
    }

    public sealed class ClassIdFactory
    {
        public IClass_ID Create(uint a, uint b) => new ClassId(a, b);
    }

    public sealed class MtlBaseLibFactory
    {
        public IMtlBaseLib Create() => new MtlBaseLib();
    }

    public sealed class ClassDirectoryStatics
    {
        public IClassDirectory Instance { get; } = new ClassDirectoryImpl();
    }

    public interface IClassDirectory
    {
        IClassDesc FindClass(SClass_ID superClassId, IClass_ID classId);
    }

    internal sealed class ClassDirectoryImpl : IClassDirectory
    {
        public IClassDesc FindClass(SClass_ID superClassId, IClass_ID classId) => ClassDesc.Find(superClassId, classId);
    }

    internal sealed class Global : IGlobal
    {
        private readonly Core _core = new Core();

        public IInterface14 COREInterface => _core;
        public IInterface14 COREInterface10 => _core;
        public IInterface14 COREInterface13 => _core;
        public IInterface14 UtilGetCOREInterface => _core;
        public IInterface9 UtilGetCOREInterface9() => _core;
        public IInterface13 UtilGetCOREInterface13() => _core;
        public AnimatableStatics Animatable { get; } = new AnimatableStatics();
        public BitmapInfoFactory BitmapInfo { get; } = new BitmapInfoFactory();
        public BitmapManager TheManager { get; } = new BitmapManager();
        public ColorFactory BMM_Color_fl { get; } = new ColorFactory();
        public GammaManager GammaMgr { get; } = new GammaManager();
        public IntervalFactory Interval { get; } = new IntervalFactory();
        public ClassIdFactory Class_ID { get; } = new ClassIdFactory();
        public ClassDirectoryStatics ClassDirectory { get; } = new ClassDirectoryStatics();
        public MtlBaseLibFactory MtlBaseLib { get; } = new MtlBaseLibFactory();
        public IBitmapTex NewDefaultBitmapTex => new BitmapTex();
        public PathConfigStatics IPathConfigMgr { get; } = new PathConfigStatics();

        public bool IsTex(IAnimatable animatable) => animatable is ITexmap;

        public bool IsMtlBase(IAnimatable animatable) => animatable is IMtlBase;

        /// <summary>The stand-in's one renderer handles every class it knows.</summary>
        public bool AreMtlAndRendererCompatible(IClassDesc mtlClass, IClassDesc rendererClass) => mtlClass != null && rendererClass != null;

        /// <summary>The host's own type names are not here: a blank lets the caller use its own.</summary>
        public string BMMGetBitmapTypeDescription(int type, uint flags) => string.Empty;
    }

    internal sealed class Core : IInterface14
    {
        private bool _quietMode;

        /// <summary>
        /// Always false here; in 3ds Max it tells whether the material editor's renderer is locked.
        /// </summary>
        public bool MEditRendererLocked => false;
        public IMtlBaseLib MaterialLibrary => Scene.MaterialLibrary;
        public IMtlBaseLib SceneMtls => Scene.SceneMaterials;
        private bool _mtlDlgShowing;

        public bool IsMtlDlgShowing => _mtlDlgShowing;
        /// <summary>
        /// Always 0 here, and the mode passed to OpenMtlDlg and CloseMtlDlg is ignored; 3ds Max
        /// opens the editor mode asked for and reports the mode in use.
        /// </summary>
        public int MtlDlgMode => 0;

        /// <summary>The material editor's window: no window is drawn, only whether it is open is kept.</summary>
        public bool CloseMtlDlg(int mode)
        {
            bool wasShowing = _mtlDlgShowing;
            _mtlDlgShowing = false;
            return wasShowing;
        }

        public void OpenMtlDlg(int mode) => _mtlDlgShowing = true;

        /// <summary>
        /// The flag is only stored and handed back; no dialog is held back by it here, whereas 3ds
        /// Max's quiet mode suppresses message boxes.
        /// </summary>
        public bool SetQuietMode(bool onOff)
        {
            var before = _quietMode;
            _quietMode = onOff;
            return before;
        }

        /// <summary>
        /// createIfMissing is ignored, and both this query and the material editor's return the one
        /// scanline renderer; 3ds Max gives the renderer currently assigned.
        /// </summary>
        public IRenderer GetProductionRenderer(bool createIfMissing) => Renderer.Scanline;

        public IRenderer GetMEditRenderer(bool createIfMissing) => Renderer.Scanline;

        public int LoadMaterialLib(string file, IMtlBaseLib library) => (library as MtlBaseLib)?.Load(file) ?? 0;

        public int SaveMaterialLib(string file, IMtlBaseLib library) => (library as MtlBaseLib)?.Save(file) ?? 0;

        /// <summary>The image formats System.Drawing reads here stand for the host's bitmap loaders.</summary>
        public bool CanImportBitmap(string extension)
        {
            switch ((extension ?? string.Empty).TrimStart('.').ToLowerInvariant())
            {
                case "bmp": case "gif": case "jpg": case "jpeg": case "png": case "tif": case "tiff":
                    return true;
                default:
                    return false;
            }
        }

        public IAnimatable CreateInstance(SClass_ID superClassId, IClass_ID classId) => ClassDesc.Create(superClassId, classId);

        public void Dispose()
        {
        }
    }
}
