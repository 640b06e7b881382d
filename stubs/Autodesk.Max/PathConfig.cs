// Stand-in for 3ds Max's Autodesk.Max assembly: the path manager, which resolves a path against
// the current project folder. The project folder is the ProjectFolder setting (HostSettings).
using System;
using System.IO;

namespace Autodesk.Max
{
    public sealed class PathConfigStatics
    {
        public IIPathConfigMgr PathConfigMgr { get; } = new PathConfigManager();
    }

    public interface IIPathConfigMgr
    {
        IPath CurrentProjectFolderPath { get; }
    }

    public interface IPath
    {
        string String { get; }
        IPath SetPath(string path);
        IPath ConvertToAbsolute { get; }
    }

    internal sealed class PathConfigManager : IIPathConfigMgr
    {
        public IPath CurrentProjectFolderPath => new MaxPath(HostSettings.GetFolder("ProjectFolder"), HostSettings.GetFolder("ProjectFolder"));
    }

    internal sealed class MaxPath : IPath
    {
        private readonly string _project;

        public MaxPath(string path, string project)
        {
            String = path;
            _project = project;
        }

        public string String { get; private set; }

        public IPath SetPath(string path)
        {
            String = path;
            return this;
        }

        public IPath ConvertToAbsolute => new MaxPath(Path.GetFullPath(Path.Combine(_project, String ?? string.Empty)), _project);
    }
}
