// Stand-in for 3ds Max's Autodesk.Max assembly: the enums and small value objects the plug-in
// names. Only the members the plug-in uses.
using System;

namespace Autodesk.Max
{
    public enum SClass_ID : uint
    {
        Material = 0xC00,
        Texmap = 0xC10,
        Renderer = 0xF00,
    }

    /// <summary>The super class numbers as plain values; they equal SClass_ID's.</summary>
    public enum SuperClassIDs : uint
    {
        Material = SClass_ID.Material,
    }

    public enum ParamType2
    {
        Int = 1,
        Filename = 10,
    }

    public enum PostageStampSize
    {
        matThumb = 0,
        matCatalog = 1,
        matFull = 2,
    }

    public interface IClass_ID : IDisposable
    {
        uint PartA { get; }
        uint PartB { get; }
    }

    public interface IInterval : IDisposable
    {
        int Start { get; }
        int End { get; }
    }

    /// <summary>A material's postage stamp: 3 bytes a pixel, BGR, rows bottom-up.</summary>
    public interface IPStamp : IDisposable
    {
        int Width { get; }
        byte[] Image { get; }
    }

    public interface IClassDesc
    {
        SClass_ID SuperClassID { get; }
        IClass_ID ClassID { get; }
        string ClassName { get; }
    }

    public interface IRenderer : IAnimatable
    {
    }

    internal sealed class ClassId : IClass_ID
    {
        public ClassId(uint a, uint b)
        {
            PartA = a;
            PartB = b;
        }

        public uint PartA { get; }
        public uint PartB { get; }

        public bool Is(IClass_ID other) => other != null && other.PartA == PartA && other.PartB == PartB;

        public void Dispose()
        {
        }
    }

    internal sealed class Interval : IInterval
    {
        public Interval(int start, int end)
        {
            Start = start;
            End = end;
        }

        public int Start { get; }
        public int End { get; }

        public void Dispose()
        {
        }
    }
}
