// Stand-in for AssimpNet's imported scene (see AssimpLibrary.cs): what the viewer and its 3D helpers
// read of a scene. No importer is present, so no scene is ever filled; an empty one has nothing in it.
using System.Collections.Generic;

namespace Assimp
{
    public sealed class Animation
    {
        public string Name { get; set; }
    }

    public sealed class Scene
    {
        public List<Animation> Animations { get; } = new List<Animation>();
        public int AnimationCount => Animations.Count;
        public bool HasAnimations => Animations.Count > 0;
        public int MeshCount { get; set; }
        public bool HasMeshes => MeshCount > 0;
        public int MaterialCount { get; set; }
        public bool HasMaterials => MaterialCount > 0;
        public int TextureCount { get; set; }
        public bool HasTextures => TextureCount > 0;
    }
}
