// Stand-in for 3ds Max's Autodesk.Max assembly: the scene objects the plug-in reaches by handle
// (materials, maps, material libraries, parameter blocks). The stand-in's scene is only what the
// plug-in puts in it or loads from a library file; nothing is rendered.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;

namespace Autodesk.Max
{
    public interface IAnimatable : IDisposable
    {
        SClass_ID SuperClassID { get; }
        IClass_ID ClassID { get; }
        string ClassName { get; }
        int NumParamBlocks { get; }
        IIParamBlock2 GetParamBlock(int index);
    }

    public interface IMtlBase : IAnimatable
    {
        string Name { get; set; }
        string GetFullName(bool localized);
        IPStamp CreatePStamp(PostageStampSize size, bool render);
        void Update(int t, IInterval valid);
    }

    public interface IMtl : IMtlBase
    {
    }

    public interface ITexmap : IMtlBase
    {
        void RenderBitmap(int t, IBitmap bm, float scale3D, bool filter);
    }

    public interface IBitmapTex : ITexmap
    {
        string MapName { get; }
        void SetMapName(string name, bool isUIAction);
        IBitmap GetBitmap(int t);
    }

    public interface IMtlBaseLib : IAnimatable
    {
        int Count { get; }
        int NumSubs { get; }
        IMtlBase this[int index] { get; }
        int Add(IMtlBase mtl);
        int Remove(IMtlBase mtl);
    }

    public interface IIParamBlock2 : IDisposable
    {
        int NumParams { get; }
        short IndextoID(int index);
        string GetLocalName(short id, int tabIndex, bool localized);
        string GetStr(short id, int t, int tabIndex);
        bool SetValue(short id, int t, string value, int tabIndex);
        bool SetValue(short id, int t, int value, int tabIndex);
    }

    /// <summary>The stand-in's scene: every object by its animatable handle.</summary>
    internal static class Scene
    {
        private static readonly Dictionary<ulong, Animatable> Objects = new Dictionary<ulong, Animatable>();
        private static ulong _lastHandle;

        public static readonly MtlBaseLib MaterialLibrary = new MtlBaseLib();

        public static ulong Register(Animatable animatable)
        {
            lock (Objects)
            {
                Objects[++_lastHandle] = animatable;
                return _lastHandle;
            }
        }

        public static IAnimatable Find(ulong handle)
        {
            lock (Objects)
                return Objects.TryGetValue(handle, out var animatable) ? animatable : null;
        }
    }

    internal abstract class Animatable : IAnimatable
    {
        protected Animatable(ClassDesc classDesc)
        {
            Class = classDesc;
            Handle = Scene.Register(this);
        }

        public ulong Handle { get; }
        public ClassDesc Class { get; }
        public SClass_ID SuperClassID => Class.SuperClassID;
        public IClass_ID ClassID => Class.ClassID;
        public string ClassName => Class.ClassName;
        public ParamBlock Parameters { get; } = new ParamBlock();
        public int NumParamBlocks => Parameters.NumParams > 0 ? 1 : 0;

        public IIParamBlock2 GetParamBlock(int index) => index < NumParamBlocks ? Parameters : null;

        /// <summary>The wrapper goes, the scene object stays, as in the host.</summary>
        public void Dispose()
        {
        }
    }

    internal class MtlBase : Animatable, IMtl
    {
        public MtlBase(ClassDesc classDesc, string name = "") : base(classDesc)
        {
            Name = name;
        }

        public string Name { get; set; }

        public string GetFullName(bool localized) => Name + "  ( " + ClassName + " )";

        /// <summary>Nothing is rendered here, so there is no stamp.</summary>
        public IPStamp CreatePStamp(PostageStampSize size, bool render) => null;

        public void Update(int t, IInterval valid)
        {
        }
    }

    internal class Texmap : MtlBase, ITexmap
    {
        public Texmap(ClassDesc classDesc, string name = "") : base(classDesc, name)
        {
        }

        /// <summary>A procedural map is not rendered: the bitmap stays as it is.</summary>
        public virtual void RenderBitmap(int t, IBitmap bm, float scale3D, bool filter)
        {
        }
    }

    /// <summary>A map that shows an image file: its one parameter is the file name.</summary>
    internal sealed class BitmapTex : Texmap, IBitmapTex
    {
        public BitmapTex(string name = "") : base(ClassDesc.BitmapTex, name)
        {
            Parameters.Add("filename", ParamType2.Filename, string.Empty);
        }

        public string MapName => Parameters.GetStr(0, 0, 0);

        public void SetMapName(string name, bool isUIAction) => Parameters.SetValue(0, 0, name ?? string.Empty, 0);

        public IBitmap GetBitmap(int t) => MaxBitmap.Load(MapName);

        /// <summary>Copies the map's image, scaled, into the bitmap.</summary>
        public override void RenderBitmap(int t, IBitmap bm, float scale3D, bool filter)
        {
            using (var source = GetBitmap(t))
            {
                if (source != null)
                    (bm as MaxBitmap)?.CopyImage(source, 0, 0);
            }
        }
    }

    internal sealed class MtlBaseLib : Animatable, IMtlBaseLib
    {
        private readonly List<IMtlBase> _items = new List<IMtlBase>();

        public MtlBaseLib() : base(ClassDesc.MaterialLibrary)
        {
        }

        public int Count => _items.Count;
        public int NumSubs => _items.Count;
        public IMtlBase this[int index] => _items[index];

        public int Add(IMtlBase mtl)
        {
            if (!_items.Contains(mtl))
                _items.Add(mtl);
            return _items.IndexOf(mtl);
        }

        public int Remove(IMtlBase mtl) => _items.Remove(mtl) ? 1 : 0;

        /// <summary>
        /// The stand-in's own library file (a real .mat file cannot be read here): one line a
        /// material, "superclass	classA	classB	name	map file".
        /// </summary>
        public int Save(string file)
        {
            File.WriteAllLines(file, _items.Select(m => string.Join("\t", (uint)m.SuperClassID, m.ClassID.PartA, m.ClassID.PartB, m.Name, (m as IBitmapTex)?.MapName ?? string.Empty)));
            return Count;
        }

        public int Load(string file)
        {
            if (!File.Exists(file))
                return 0;

            _items.Clear();
            foreach (var fields in File.ReadAllLines(file).Select(line => line.Split('\t')).Where(f => f.Length == 5))
            {
                var created = ClassDesc.Create((SClass_ID)uint.Parse(fields[0]), new ClassId(uint.Parse(fields[1]), uint.Parse(fields[2]))) as MtlBase;
                if (created == null)
                    continue;
                created.Name = fields[3];
                (created as IBitmapTex)?.SetMapName(fields[4], false);
                _items.Add(created);
            }

            return 1;
        }
    }

    /// <summary>One parameter block: named, typed values addressed by id (the index here).</summary>
    internal sealed class ParamBlock : IIParamBlock2
    {
        private readonly List<(string Name, ParamType2 Type, object Value)> _params = new List<(string, ParamType2, object)>();

        public int NumParams => _params.Count;

        public void Add(string name, ParamType2 type, object value) => _params.Add((name, type, value));

        public short IndextoID(int index) => (short)index;

        public string GetLocalName(short id, int tabIndex, bool localized) => _params[id].Name;

        public string GetStr(short id, int t, int tabIndex) => _params[id].Value as string;

        public bool SetValue(short id, int t, string value, int tabIndex) => Set(id, ParamType2.Filename, value);

        public bool SetValue(short id, int t, int value, int tabIndex) => Set(id, ParamType2.Int, value);

        private bool Set(short id, ParamType2 type, object value)
        {
            if (id < 0 || id >= _params.Count || _params[id].Type != type)
                return false;
            _params[id] = (_params[id].Name, type, value);
            return true;
        }

        public void Dispose()
        {
        }
    }

    internal sealed class Renderer : Animatable, IRenderer
    {
        public static readonly Renderer Scanline = new Renderer();

        private Renderer() : base(ClassDesc.Scanline)
        {
        }
    }

    /// <summary>The classes the stand-in knows; a class of a plug-in that is not here is not found.</summary>
    internal sealed class ClassDesc : IClassDesc
    {
        public static readonly ClassDesc Scanline = new ClassDesc(SClass_ID.Renderer, 1, 0, "Default Scanline Renderer");
        public static readonly ClassDesc Standard = new ClassDesc(SClass_ID.Material, 2, 0, "Standard");
        public static readonly ClassDesc BitmapTex = new ClassDesc(SClass_ID.Texmap, 0x240, 0, "Bitmap");
        public static readonly ClassDesc MaterialLibrary = new ClassDesc(0, 0x1000, 0, "MtlBaseLib");
        private static readonly ClassDesc[] All = { Scanline, Standard, BitmapTex };

        private ClassDesc(SClass_ID superClassId, uint a, uint b, string name)
        {
            SuperClassID = superClassId;
            ClassID = new ClassId(a, b);
            ClassName = name;
        }

        public SClass_ID SuperClassID { get; }
        public IClass_ID ClassID { get; }
        public string ClassName { get; }

        public static ClassDesc Find(SClass_ID superClassId, IClass_ID classId) => All.FirstOrDefault(c => c.SuperClassID == superClassId && ((ClassId)c.ClassID).Is(classId));

        public static IAnimatable Create(SClass_ID superClassId, IClass_ID classId)
        {
            var classDesc = Find(superClassId, classId);
            if (classDesc == BitmapTex)
                return new BitmapTex();
            if (classDesc == Standard)
                return new MtlBase(Standard);
            return null;
        }
    }
}
