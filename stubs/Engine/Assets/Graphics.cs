// Stand-in of Unity's textures, sprites, materials, renderers and cameras: plain data, nothing is drawn.
using System;
using System.IO;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode { get; set; }
        public TextureWrapMode wrapMode { get; set; }
    }

    public class Texture2D : Texture
    {
        internal byte[] encoded = Array.Empty<byte>();
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height) { }

        /// <summary>Reads the size of a PNG (IHDR); other files count as 1x1.</summary>
        internal static Texture2D FromFile(string path)
        {
            var t = new Texture2D(1, 1);
            t.LoadImage(File.ReadAllBytes(path));
            return t;
        }

        public bool LoadImage(byte[] data)
        {
            encoded = data ?? Array.Empty<byte>();
            if (encoded.Length >= 24 && encoded[1] == 'P' && encoded[2] == 'N' && encoded[3] == 'G')
            {
                width = encoded[16] << 24 | encoded[17] << 16 | encoded[18] << 8 | encoded[19];
                height = encoded[20] << 24 | encoded[21] << 16 | encoded[22] << 8 | encoded[23];
                return true;
            }
            // Non-empty data counts as loaded and non-PNG data keeps the old size, while Unity
            // also decodes JPG and returns false for data it cannot decode.
            return encoded.Length > 0;
        }
        /// <summary>
        /// Returns the bytes last loaded, whatever their format, or else the blank picture, while
        /// Unity encodes the texture's pixels.
        /// </summary>
        public byte[] EncodeToPNG() => encoded.Length > 0 ? encoded : BlankPng;
        public byte[] EncodeToJPG() => EncodeToPNG();
        public void Apply() { }
        /// <summary>
        /// Only resizes the texture to the source rectangle, while Unity copies pixels in at destX,
        /// destY without resizing.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY) { width = (int)source.width; height = (int)source.height; }
        public Color GetPixel(int x, int y) => Color.clear;
        public void SetPixel(int x, int y, Color c) { }

        /// <summary>A 1x1 transparent PNG: the placeholder picture.</summary>
        internal static readonly byte[] BlankPng = Convert.FromBase64String(
            "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg==");
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
        public static RenderTexture active { get; set; }
        public void Release() { }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public Bounds bounds => new Bounds(Vector3.zero, new Vector3(rect.width / 100f, rect.height / 100f, 0));
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect, pivot = pivot, name = texture?.name ?? "" };
        /// <summary>
        /// pixelsPerUnit is ignored, so bounds always assume 100 pixels per unit.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) => Create(texture, rect, pivot);
    }

    public class Shader : Object
    {
        /// <summary>
        /// Always returns a shader, unlike Unity, which returns null for an unknown name.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
        public static int PropertyToID(string name) => name.GetHashCode();
        public static void SetGlobalFloat(string name, float value) { }
        public static void SetGlobalFloat(int id, float value) { }
        public static void SetGlobalVector(string name, Vector4 value) { }
        public static void SetGlobalColor(string name, Color value) { }
    }

    public class Material : Object
    {
        readonly System.Collections.Generic.Dictionary<string, object> values = new System.Collections.Generic.Dictionary<string, object>();
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source) { shader = source.shader; color = source.color; }
        public Shader shader { get; set; }
        public Color color { get; set; } = Color.white;
        public Texture mainTexture { get; set; }
        public void SetFloat(string name, float v) => values[name] = v;
        /// <summary>
        /// The value is stored under the id's digits, so GetFloat(name) does not see it, while in
        /// Unity the id and the name address the same property.
        /// </summary>
        public void SetFloat(int id, float v) => values[id.ToString()] = v;
        public float GetFloat(string name) => values.TryGetValue(name, out var v) ? (float)v : 0f;
        public void SetColor(string name, Color c) => values[name] = c;
        public Color GetColor(string name) => values.TryGetValue(name, out var v) ? (Color)v : Color.white;
        public void SetVector(string name, Vector4 v) => values[name] = v;
        public void SetTexture(string name, Texture t) => values[name] = t;
        public void SetInt(string name, int v) => values[name] = v;
        public bool HasProperty(string name) => true;
        public void EnableKeyword(string k) { }
        public void DisableKeyword(string k) { }
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public Material material { get; set; }
        /// <summary>
        /// This is the same material as material, unlike Unity, where reading material gives the
        /// renderer its own copy.
        /// </summary>
        public Material sharedMaterial { get => material; set => material = value; }
        public Material[] materials { get; set; } = Array.Empty<Material>();
        public int sortingOrder { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public int sortingLayerID { get; set; }
        public bool isVisible => enabled && gameObject.activeInHierarchy;
        public Bounds bounds => new Bounds(transform.position, Vector3.one);
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }
        public bool flipY { get; set; }
        public Vector2 size { get; set; } = Vector2.one;
        public SpriteDrawMode drawMode { get; set; } = SpriteDrawMode.Simple;
        public SpriteMaskInteraction maskInteraction { get; set; } = SpriteMaskInteraction.None;
    }

    public enum SpriteDrawMode { Simple, Sliced, Tiled }
    public enum SpriteMaskInteraction { None, VisibleInsideMask, VisibleOutsideMask }

    public class MeshRenderer : Renderer { }

    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }

    public class Camera : Behaviour
    {
        /// <summary>
        /// Returns any camera found, unlike Unity, which returns the first enabled camera tagged
        /// MainCamera.
        /// </summary>
        public static Camera main => FindObjectOfType<Camera>();
        public bool orthographic { get; set; } = true;
        public float orthographicSize { get; set; } = 5f;
        public float fieldOfView { get; set; } = 60f;
        public float aspect => (float)Screen.width / Screen.height;
        public float depth { get; set; }
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public Color backgroundColor { get; set; }
        public CameraClearFlags clearFlags { get; set; }
        public int cullingMask { get; set; } = -1;
        public RenderTexture targetTexture { get; set; }
        public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
        public int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;

        /// <summary>World to screen for an orthographic camera centred on its position.</summary>
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            var c = transform.position;
            float unitsPerPixel = 2f * orthographicSize / Screen.height;
            return new Vector3((p.x - c.x) / unitsPerPixel + Screen.width / 2f, (p.y - c.y) / unitsPerPixel + Screen.height / 2f, p.z - c.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 s)
        {
            var c = transform.position;
            float unitsPerPixel = 2f * orthographicSize / Screen.height;
            return new Vector3(c.x + (s.x - Screen.width / 2f) * unitsPerPixel, c.y + (s.y - Screen.height / 2f) * unitsPerPixel, c.z + s.z);
        }
        public Vector3 ViewportToWorldPoint(Vector3 v) => ScreenToWorldPoint(new Vector3(v.x * Screen.width, v.y * Screen.height, v.z));
        public Vector3 WorldToViewportPoint(Vector3 p) { var s = WorldToScreenPoint(p); return new Vector3(s.x / Screen.width, s.y / Screen.height, s.z); }
        public Ray ScreenPointToRay(Vector3 s) => new Ray(ScreenToWorldPoint(s), Vector3.forward);
        public void Render() { }
    }

    public struct Ray
    {
        public Vector3 origin, direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction; }
        public Vector3 GetPoint(float d) => origin + direction * d;
    }
}
