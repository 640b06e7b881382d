// Stand-in for 3ds Max's Autodesk.Max assembly: the scene objects the plug-in reaches by handle
// (materials, maps, material libraries, parameter blocks). The stand-in's scene is only what the
// plug-in puts in it or loads from a library file (its materials: the SceneMaterials setting's file);
// nothing is rendered.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;

namespace Autodesk.Max
{
    /// <summary>
    /// Each material, map, library and renderer registers itself in a static table when it is
    /// built, takes the next handle from a counter that starts at 1, and can be found again by that
    /// handle. A material gets a fixed array of map slots from its class, and a bitmap map keeps
    /// its file name as the single parameter of its parameter block. A library saves its tree of
    /// materials and their nested maps as tab-separated lines and can read that tree back. Only the
    /// Standard material and Bitmap map classes can be created again on load, and the scene
    /// materials are read from a file the first time Scene is used.
    /// </summary>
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
        int NumSubTexmaps { get; }
        ITexmap GetSubTexmap(int i);
        void SetSubTexmap(int i, ITexmap m);
        string GetSubTexmapSlotName(int i, bool localized);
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

        /// <summary>The scene's materials: those of the library file that the SceneMaterials setting names.</summary>
        public static readonly MtlBaseLib SceneMaterials = LoadSceneMaterials();

        private static MtlBaseLib LoadSceneMaterials()
        {
            var library = new MtlBaseLib();
            library.Load(HostSettings.Get("SceneMaterials"));
            return library;
        }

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
        private readonly ITexmap[] _maps;

        public MtlBase(ClassDesc classDesc, string name = "") : base(classDesc)
        {
            Name = name;
            _maps = new ITexmap[classDesc.SlotNames.Length];
        }

        public string Name { get; set; }

        public string GetFullName(bool localized) => Name + "  ( " + ClassName + " )";

        /// <summary>
        /// Nothing is rendered here: the stamp shows the picture of the first bitmap among the
        /// material's maps (its own for a bitmap), scaled; without one it is mid grey.
        /// </summary>
        public IPStamp CreatePStamp(PostageStampSize size, bool render)
        {
            var width = size == PostageStampSize.matThumb ? 24 : size == PostageStampSize.matCatalog ? 32 : 88;
            using (var stamp = new Bitmap(width, width))
            using (var graphics = Graphics.FromImage(stamp))
            using (var picture = FirstBitmap(this)?.GetBitmap(0) as MaxBitmap)
            {
                graphics.Clear(Color.Gray);
                if (picture != null)
                    graphics.DrawImage(picture.Pixels, 0, 0, width, width);
                var bytes = new byte[width * width * 3];
                for (var i = 0; i < bytes.Length; i += 3)
                {
                    var pixel = stamp.GetPixel(i / 3 % width, width - 1 - i / 3 / width);
                    bytes[i] = pixel.B;
                    bytes[i + 1] = pixel.G;
                    bytes[i + 2] = pixel.R;
                }

                return new PStamp(width, bytes);
            }
        }

        private static IBitmapTex FirstBitmap(IMtlBase mtl) => mtl as IBitmapTex ??
            Enumerable.Range(0, mtl.NumSubTexmaps).Select(mtl.GetSubTexmap).Where(map => map != null).Select(FirstBitmap).FirstOrDefault(map => map != null);

        /// <summary>
        /// Update does nothing in this stub, while in 3ds Max it brings the material's values up to
        /// date for time t.
        /// </summary>
        public void Update(int t, IInterval valid)
        {
        }

        /// <summary>The map slots of the class (ClassDesc.SlotNames).</summary>
        public int NumSubTexmaps => _maps.Length;

        public ITexmap GetSubTexmap(int i) => i >= 0 && i < _maps.Length ? _maps[i] : null;

        public void SetSubTexmap(int i, ITexmap m)
        {
            if (i >= 0 && i < _maps.Length)
                _maps[i] = m;
        }

        /// <summary>
        /// The slot index is not range-checked here, unlike GetSubTexmap and SetSubTexmap, so an
        /// index outside the class's slot names throws.
        /// </summary>
        public string GetSubTexmapSlotName(int i, bool localized) => Class.SlotNames[i];
    }

    internal sealed class PStamp : IPStamp
    {
        public PStamp(int width, byte[] image)
        {
            Width = width;
            Image = image;
        }

        public int Width { get; }
        public byte[] Image { get; }

        public void Dispose()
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
        /// The stand-in's own library file (a real .mat file cannot be read here): one line an
        /// object, "superclass	classA	classB	name	map file"; a map in a slot of the object
        /// above it adds "	depth	slot" (depth 1 for a material's map).
        /// </summary>
        public int Save(string file)
        {
            var lines = new List<string>();
            foreach (var mtl in _items)
                Write(lines, mtl, 0, 0);
            File.WriteAllLines(file, lines);
            return 1;
        }

        private static void Write(List<string> lines, IMtlBase mtl, int depth, int slot)
        {
            var line = string.Join("\t", (uint)mtl.SuperClassID, mtl.ClassID.PartA, mtl.ClassID.PartB, mtl.Name, (mtl as IBitmapTex)?.MapName ?? string.Empty);
            lines.Add(depth == 0 ? line : string.Join("\t", line, depth, slot));
            for (var i = 0; i < mtl.NumSubTexmaps; i++)
            {
                if (mtl.GetSubTexmap(i) != null)
                    Write(lines, mtl.GetSubTexmap(i), depth + 1, i);
            }
        }

        public int Load(string file)
        {
            if (!File.Exists(file))
                return 0;

            _items.Clear();
            // The objects above the line being read, by depth; a map of an unknown class keeps its own maps out.
            var parents = new List<MtlBase>();
            foreach (var fields in File.ReadAllLines(file).Select(line => line.Split('\t')).Where(f => f.Length == 5 || f.Length == 7))
            {
                var depth = fields.Length == 7 ? int.Parse(fields[5]) : 0;
                // When a line's depth is deeper than the chain of parents read so far, for example
                // a map whose parent was skipped because its class is unknown, the whole branch
                // under that line is dropped.
                if (depth > parents.Count)
                    continue;
                parents.RemoveRange(depth, parents.Count - depth);
                var created = ClassDesc.Create((SClass_ID)uint.Parse(fields[0]), new ClassId(uint.Parse(fields[1]), uint.Parse(fields[2]))) as MtlBase;
                if (created == null)
                    continue;
                created.Name = fields[3];
                (created as IBitmapTex)?.SetMapName(fields[4], false);
                if (depth == 0)
                    _items.Add(created);
                else
                    parents[depth - 1].SetSubTexmap(int.Parse(fields[6]), created as ITexmap);
                parents.Add(created);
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

        /// <summary>
        /// In this stub only a parameter typed Filename takes a string, while in 3ds Max a string
        /// can also be set on a parameter of another string type.
        /// </summary>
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
        public static readonly ClassDesc Standard = new ClassDesc(SClass_ID.Material, 2, 0, "Standard", "Diffuse Color", "Bump");
        public static readonly ClassDesc BitmapTex = new ClassDesc(SClass_ID.Texmap, 0x240, 0, "Bitmap");
        public static readonly ClassDesc MaterialLibrary = new ClassDesc(0, 0x1000, 0, "MtlBaseLib");
        private static readonly ClassDesc[] All = { Scanline, Standard, BitmapTex };

        private ClassDesc(SClass_ID superClassId, uint a, uint b, string name, params string[] slotNames)
        {
            SuperClassID = superClassId;
            ClassID = new ClassId(a, b);
            ClassName = name;
            SlotNames = slotNames;
        }

        /// <summary>The names of the class's map slots.</summary>
        public string[] SlotNames { get; }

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
