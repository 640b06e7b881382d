// Stand-in for AssimpNet's imported scene (see AssimpLibrary.cs): what the viewer and its 3D helpers
// read of a scene. No importer is present, so no scene is ever filled; an empty one has nothing in it.
using System;
using System.Collections.Generic;

namespace Assimp
{
    public sealed class Animation
    {
        public string Name { get; set; }
        public double DurationInTicks { get; set; }
        public double TicksPerSecond { get; set; }
    }

    public sealed class Mesh
    {
        public int FaceCount { get; set; }
        public int VertexCount { get; set; }
    }

    /// <summary>An import that failed.</summary>
    public class AssimpException : Exception
    {
        public AssimpException(string message) : base(message) { }
    }

    public sealed class Scene
    {
        public List<Animation> Animations { get; } = new List<Animation>();
        public int AnimationCount => Animations.Count;
        public bool HasAnimations => Animations.Count > 0;
        public List<Mesh> Meshes { get; } = new List<Mesh>();
        public int MeshCount => Meshes.Count;
        public bool HasMeshes => MeshCount > 0;
        public int MaterialCount { get; set; }
        public bool HasMaterials => MaterialCount > 0;
        public int TextureCount { get; set; }
        public bool HasTextures => TextureCount > 0;
        public int LightCount { get; set; }
        public int CameraCount { get; set; }
    }
}
