// Stand-in for Unity's graphics, UI and input (UnityEngine.CoreModule, UnityEngine.UI, TextMeshPro,
// the Input manager). Textures, sprites, renderers, canvases and text hold their values; nothing
// is drawn. Input is set by the host: keys, mouse position and scroll.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum TextureFormat { RGBA32 }
    public enum FilterMode { Point, Bilinear }
    public enum RenderMode { ScreenSpaceOverlay }
    public enum KeyCode { None, H, J, K }

    public class Texture2D : Object
    {
        private Color[] pixels;

        public int width { get; private set; }
        public int height { get; private set; }
        public FilterMode filterMode { get; set; }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) => Resize(width, height);

        internal void Resize(int w, int h)
        {
            width = w;
            height = h;
            pixels = new Color[w * h];
        }

        public static Texture2D whiteTexture
        {
            get
            {
                var tex = new Texture2D(4, 4, TextureFormat.RGBA32, false);
                for (int i = 0; i < tex.pixels.Length; i++) tex.pixels[i] = Color.white;
                return tex;
            }
        }

        public void SetPixel(int x, int y, Color color) => pixels[y * width + x] = color;

        /// <summary>Uploads the pixels to the GPU: there is none here.</summary>
        public void Apply() { }
    }

    public static class ImageConversion
    {
        /// <summary>Reads a PNG's size from its header; the pixels stay blank.</summary>
        public static bool LoadImage(Texture2D tex, byte[] data)
        {
            byte[] signature = { 137, 80, 78, 71, 13, 10, 26, 10 };
            if (data.Length < 24 || !data.AsSpan(0, 8).SequenceEqual(signature)) return false;
            tex.Resize(BigEndian(data, 16), BigEndian(data, 20));
            return true;
        }

        private static int BigEndian(byte[] d, int at) => d[at] << 24 | d[at + 1] << 16 | d[at + 2] << 8 | d[at + 3];
    }

    public class Sprite : Object
    {
        public Bounds bounds { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            var size = new Vector2(rect.width, rect.height) / pixelsPerUnit;
            var center = new Vector2((0.5f - pivot.x) * size.x, (0.5f - pivot.y) * size.y);
            return new Sprite { bounds = new Bounds(center, size) };
        }
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public int sortingOrder { get; set; }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }
        public bool flipY { get; set; }
    }

    public class Camera : Behaviour
    {
        public float orthographicSize = 20f;

        public static Camera main => Object.FindObjectsOfType<Camera>().FirstOrDefault();

        /// <summary>An orthographic view centred on the camera, its height 2 x orthographicSize.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            float pixelsPerUnit = Screen.height / (2f * orthographicSize);
            Vector3 offset = position - transform.position;
            return new Vector3(Screen.width / 2f + offset.x * pixelsPerUnit, Screen.height / 2f + offset.y * pixelsPerUnit, -offset.z);
        }
    }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public int sortingOrder { get; set; }
    }

    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    /// <summary>Keys, the mouse position and the scroll wheel, as set by the host before a frame.</summary>
    public static class Input
    {
        private static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        private static readonly Dictionary<KeyCode, int> pressedOnFrame = new Dictionary<KeyCode, int>();
        private static Vector2 scroll;
        private static int scrollFrame;

        public static bool GetKey(KeyCode key) => held.Contains(key);

        public static bool GetKeyDown(KeyCode key) => held.Contains(key) && pressedOnFrame.TryGetValue(key, out int f) && f == Time.frameCount;

        /// <summary>Holds or releases a key; a key pressed now counts as pressed down on the next frame.</summary>
        public static void SetKey(KeyCode key, bool down)
        {
            if (down && held.Add(key)) pressedOnFrame[key] = Time.frameCount + 1;
            if (!down) held.Remove(key);
        }

        public static Vector3 mousePosition { get; set; }

        /// <summary>Lasts the next frame only, like one turn of the wheel.</summary>
        public static Vector2 mouseScrollDelta
        {
            get => scrollFrame == Time.frameCount ? scroll : Vector2.zero;
            set { scroll = value; scrollFrame = Time.frameCount + 1; }
        }
    }
}

namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public bool preserveAspect { get; set; }
        public bool raycastTarget { get; set; } = true;
    }
}

namespace TMPro
{
    public enum TextAlignmentOptions { Center }

    public class TextMeshProUGUI : UnityEngine.Behaviour
    {
        public string text { get; set; }
        public float fontSize { get; set; } = 36f;
        public TextAlignmentOptions alignment { get; set; }
        public UnityEngine.Color color { get; set; } = UnityEngine.Color.white;
    }
}
