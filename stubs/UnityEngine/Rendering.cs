// Stand-in for Unity's renderers, materials, textures, cameras, lights, terrain and render settings:
// plain fields, no rendering.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Rendering
{
    /// <summary>
    /// Renderers, cameras, lights and materials keep plain settings, and a renderer's property
    /// block is copied in and out entry by entry.
    /// </summary>
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }

    public class Shader : Object { }

    public class Material : Object
    {
        public Shader shader;
        public Material(string name) { this.name = name; }
    }

    public class Texture : Object
    {
        public int width = 1, height = 1;
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        /// <summary>
        /// Pixels are discarded; Unity would store them.
        /// </summary>
        public void SetPixel(int x, int y, Color color) { }
        public void Apply() { }
    }

    public class Sprite : Object
    {
        public Texture2D texture;
        public Rect textureRect;
    }

    public class MaterialPropertyBlock
    {
        internal readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public void SetFloat(string property, float value) => values[property] = value;
        public void SetVector(string property, Vector4 value) => values[property] = value;
    }

    public class Renderer : Component
    {
        private readonly MaterialPropertyBlock block = new MaterialPropertyBlock();
        public bool enabled = true;
        public bool forceRenderingOff;
        public Material[] sharedMaterials = new Material[0];

        public Material sharedMaterial
        {
            get => sharedMaterials.FirstOrDefault();
            set => sharedMaterials = new[] { value };
        }

        public void GetPropertyBlock(MaterialPropertyBlock into)
        {
            into.values.Clear();
            foreach (var kv in block.values) into.values[kv.Key] = kv.Value;
        }

        public void SetPropertyBlock(MaterialPropertyBlock from)
        {
            block.values.Clear();
            foreach (var kv in from.values) block.values[kv.Key] = kv.Value;
        }
    }

    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { }
    public class ParticleSystemRenderer : Renderer { }

    public class Camera : Behaviour
    {
        public int cullingMask = -1;
        public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
        public Color backgroundColor;
        public float fieldOfView = 60f;

        /// <summary>
        /// Picks the first enabled Camera whatever its tag, unlike Unity, which returns one tagged
        /// MainCamera.
        /// </summary>
        public static Camera main => FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled);
    }

    public class Light : Behaviour
    {
        public float intensity = 1f;
    }

    public class Terrain : Behaviour
    {
        public bool drawHeightmap = true;
        public bool drawTreesAndFoliage = true;
    }

    public static class RenderSettings
    {
        public static Color ambientLight = new Color(0.5f, 0.5f, 0.5f);
        public static float ambientIntensity = 1f;
    }
}
