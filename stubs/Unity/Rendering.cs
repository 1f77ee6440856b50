// Stand-in for Unity's rendering, physics and audio components (not Unity itself): meshes with
// bounds from their vertices, textures, shaders that declare their properties, materials, sprites,
// PNG headers, lights, colliders, audio sources, layers and the graphics device.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum GraphicsDeviceType { Null = 4, Vulkan = 21 }
    public enum RenderQueue { Geometry = 2000 }
    public enum BlendMode { Zero = 0, One = 1 }
    public enum IndexFormat { UInt16, UInt32 }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object { }
}

namespace UnityEngine
{
    public static class SystemInfo
    {
        /// <summary>Null when the game runs as a headless server (-nographics); set by the world's start.</summary>
        public static GraphicsDeviceType graphicsDeviceType { get; set; }
    }

    public sealed class Mesh : Object
    {
        private Vector3[] points = new Vector3[0];
        public IndexFormat indexFormat = IndexFormat.UInt16;
        public Vector2[] uv = new Vector2[0];
        public int[] triangles = new int[0];
        public Bounds bounds;
        public Vector3[] vertices { get { return points; } set { points = value; RecalculateBounds(); } }
        public void RecalculateBounds()
        {
            if (points.Length == 0) { bounds = new Bounds(); return; }
            Vector3 lo = points.Aggregate(Vector3.Min), hi = points.Aggregate(Vector3.Max);
            bounds = new Bounds((lo + hi) * .5f, hi - lo);
        }
        /// <summary>Normals serve only the renderer, which is not rebuilt.</summary>
        public void RecalculateNormals() { }
        internal static readonly Mesh Cube = new Mesh
        {
            name = "Cube",
            vertices = Enumerable.Range(0, 8).Select(i => new Vector3((i & 1) - .5f, (i >> 1 & 1) - .5f, (i >> 2 & 1) - .5f)).ToArray()
        };
    }

    public enum TextureFormat { RGBA32 = 4 }
    public enum TextureWrapMode { Repeat }
    public enum FilterMode { Bilinear }

    public class Texture : Object
    {
        public int width { get; internal set; }
        public int height { get; internal set; }
        public TextureWrapMode wrapMode;
        public FilterMode filterMode = FilterMode.Bilinear;
    }

    public sealed class Texture2D : Texture
    {
        internal bool readable = true;
        /// <summary>
        /// The format and mip chain are ignored here, whereas Unity's texture keeps them.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) { this.width = width; this.height = height; }
        public static Texture2D whiteTexture { get; } = White();
        private static Texture2D White()
        {
            var t = new Texture2D(4, 4, TextureFormat.RGBA32, false) { name = "UnityWhite" };
            t.SetPixels(Enumerable.Repeat(Color.white, 16).ToArray());
            t.readable = false;
            return t;
        }
        /// <summary>
        /// The colors are checked but never stored here, whereas Unity keeps them as the texture's
        /// pixels.
        /// </summary>
        public void SetPixels(Color[] colors)
        {
            if (!readable) throw new InvalidOperationException("Texture '" + name + "' is not readable.");
            if (colors.Length != width * height) throw new ArgumentException("Array size must match the texture.");
        }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { if (makeNoLongerReadable) readable = false; }
        internal void Resize(int w, int h) { width = w; height = h; }
    }

    public static class ImageConversion
    {
        private static readonly byte[] Signature = { 137, 80, 78, 71, 13, 10, 26, 10 };
        /// <summary>Reads the PNG header: a PNG resizes the texture to its width and height.</summary>
        public static bool LoadImage(Texture2D tex, byte[] data, bool markNonReadable)
        {
            if (data == null || data.Length < 24 || !data.Take(8).SequenceEqual(Signature)) return false;
            int Int(int at) { return data[at] << 24 | data[at + 1] << 16 | data[at + 2] << 8 | data[at + 3]; }
            tex.Resize(Int(16), Int(20));
            tex.readable = !markNonReadable;
            return true;
        }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        /// <summary>
        /// The rect, pivot and pixels per unit are ignored here, whereas Unity's sprite keeps them.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            return new Sprite { texture = texture, name = texture.name };
        }
    }

    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, Shader> loaded = new Dictionary<string, Shader>();
        internal readonly string[] properties;
        /// <summary>A loaded shader with the properties it declares.</summary>
        public Shader(string name, params string[] properties) { this.name = name; this.properties = properties; loaded[name] = this; }
        public static Shader Find(string name) { return loaded.TryGetValue(name, out Shader s) ? s : null; }
    }

    public sealed class Material : Object
    {
        public Shader shader { get; private set; }
        public int renderQueue = (int)RenderQueue.Geometry;
        public string[] shaderKeywords = new string[0];
        public Material(Shader shader) { this.shader = shader; }
        public bool HasProperty(string property) { return shader.properties.Contains(property); }
        /// <summary>Property values and keywords serve only the renderer, which is not rebuilt.</summary>
        public void SetTexture(string property, Texture value) { }
        public void SetColor(string property, Color value) { }
        public void SetFloat(string property, float value) { }
        public void EnableKeyword(string keyword) { }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material[] sharedMaterials = new Material[0];
        public Material sharedMaterial
        {
            get { return sharedMaterials.FirstOrDefault(); }
            set { sharedMaterials = new[] { value }; }
        }
    }
    public sealed class MeshRenderer : Renderer { }
    public sealed class MeshFilter : Component { public Mesh sharedMesh; }
    public sealed class LODGroup : Component { }

    public class Collider : Component { public bool isTrigger; }
    public sealed class BoxCollider : Collider { public Vector3 size = Vector3.one; }
    public sealed class SphereCollider : Collider { public float radius = .5f; }

    public enum LightType { Point }
    public enum LightRenderMode { ForcePixel }
    public enum LightShadows { None }
    public enum LightmapBakeType { Realtime = 4 }
    public struct LightBakingOutput { public bool isBaked; public LightmapBakeType lightmapBakeType; }

    public sealed class Light : Behaviour
    {
        public LightType type = LightType.Point;
        public Color color = Color.white;
        public bool useColorTemperature;
        public float range = 10f, intensity = 1f, bounceIntensity = 1f;
        public LightRenderMode renderMode;
        public int cullingMask = -1, renderingLayerMask = 1;
        public LightBakingOutput bakingOutput;
        public LightShadows shadows;
    }

    public sealed class AudioClip : Object { }
    public enum AudioRolloffMode { Logarithmic }
    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop, playOnAwake = true;
        public float spatialBlend, minDistance = 1f, maxDistance = 500f, volume = 1f, pitch = 1f;
        public AudioRolloffMode rolloffMode;
        public Audio.AudioMixerGroup outputAudioMixerGroup;
    }

    public static class LayerMask
    {
        private static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "effect",
            "character", "piece", "terrain", "item", "ghost", "character_trigger", "static_solid", "piece_nonsolid" };
        public static int NameToLayer(string name) { return Array.IndexOf(names, name); }
    }
}
