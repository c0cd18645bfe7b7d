// Plain stand-in for the Unity engine's rendering, texture and audio types, written from what the
// scripts in src/ call. Nothing is drawn or heard: materials, textures and sounds keep what is set
// on them so that it can be read back, and camera images are blank pixels of the right size.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public enum TextureFormat
    {
        Alpha8 = 1,
        ARGB32 = 5,
        RGB24 = 3,
        RGBA32 = 4,
        RHalf = 15,
        RFloat = 18,
        RGBAHalf = 17,
        RGBAFloat = 20
    }

    public enum FilterMode
    {
        Point,
        Bilinear,
        Trilinear
    }

    public enum TextureWrapMode
    {
        Repeat,
        Clamp
    }

    public class Shader : Object
    {
    }

    public class Material : Object
    {
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            floats = new Dictionary<string, float>(source.floats);
            textures = new Dictionary<string, Texture>(source.textures);
            colors = new Dictionary<string, Color>(source.colors);
        }

        public Shader shader { get; set; }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }

        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

        public void SetFloat(string name, float value) { floats[name] = value; }
        public float GetFloat(string name) { return floats.TryGetValue(name, out float v) ? v : 0f; }
        public void SetTexture(string name, Texture value) { textures[name] = value; }
        public Texture GetTexture(string name) { return textures.TryGetValue(name, out Texture v) ? v : null; }
        public void SetColor(string name, Color value) { colors[name] = value; }
        public Color GetColor(string name) { return colors.TryGetValue(name, out Color v) ? v : Color.white; }
    }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
        public FilterMode filterMode = FilterMode.Bilinear;
        public TextureWrapMode wrapMode = TextureWrapMode.Repeat;
    }

    public class Texture2D : Texture
    {
        Color[] pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            format = textureFormat;
            pixels = new Color[width * height];
            Engine.Textures2D.Add(this);
        }

        public TextureFormat format { get; private set; }

        /// <summary>Rows run from the bottom; outside the texture the wrap mode clamps or repeats.</summary>
        public Color GetPixel(int x, int y)
        {
            if (wrapMode == TextureWrapMode.Clamp)
            {
                x = Mathf.Clamp(x, 0, width - 1);
                y = Mathf.Clamp(y, 0, height - 1);
            }
            else
            {
                x = ((x % width) + width) % width;
                y = ((y % height) + height) % height;
            }
            return pixels[x + y * width];
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < width && y < height)
            {
                pixels[x + y * width] = color;
            }
        }

        public Color[] GetPixels()
        {
            return (Color[])pixels.Clone();
        }

        public void SetPixels(Color[] colors)
        {
            pixels = (Color[])colors.Clone();
        }

        /// <summary>
        /// Unity's Apply uploads changed pixels to the GPU. Here the pixels live only in this
        /// array, so the empty body loses nothing that GetPixel or EncodeToPNG read.
        /// </summary>
        public void Apply()
        {
        }

        /// <summary>Nothing is rendered here, so what is read is blank (black).</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            for (int y = 0; y < (int)source.height; y++)
            {
                for (int x = 0; x < (int)source.width; x++)
                {
                    SetPixel(destX + x, destY + y, Color.black);
                }
            }
        }

        public byte[] EncodeToPNG()
        {
            var data = new byte[width * height * 4];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    Color32 c = pixels[x + (height - 1 - y) * width];
                    int i = (x + y * width) * 4;
                    data[i] = c.r;
                    data[i + 1] = c.g;
                    data[i + 2] = c.b;
                    data[i + 3] = c.a;
                }
            }
            using (var stream = new MemoryStream())
            {
                new StbImageWriteSharp.ImageWriter().WritePng(data, width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream);
                return stream.ToArray();
            }
        }

        /// <summary>Decodes PNG or JPEG data into this texture, resizing it; false when the data is no image.</summary>
        public bool LoadImage(byte[] data)
        {
            StbImageSharp.ImageResult image;
            try
            {
                image = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            }
            catch (Exception)
            {
                return false;
            }
            width = image.Width;
            height = image.Height;
            pixels = new Color[width * height];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int i = (x + (height - 1 - y) * width) * 4;
                    pixels[x + y * width] = new Color32(image.Data[i], image.Data[i + 1], image.Data[i + 2], image.Data[i + 3]);
                }
            }
            return true;
        }
    }

    public class Texture3D : Texture
    {
        Color[] pixels;

        public Texture3D(int width, int height, int depth, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
            format = textureFormat;
            pixels = new Color[width * height * depth];
            Engine.Textures3D.Add(this);
        }

        public int depth { get; private set; }
        public TextureFormat format { get; private set; }

        public void SetPixels(Color[] colors)
        {
            pixels = (Color[])colors.Clone();
        }

        public void SetPixels32(Color32[] colors)
        {
            pixels = colors.Select(c => (Color)c).ToArray();
        }

        public Color[] GetPixels()
        {
            return (Color[])pixels.Clone();
        }

        public Color32[] GetPixels32()
        {
            return pixels.Select(c => (Color32)c).ToArray();
        }

        public void Apply()
        {
        }
    }

    public class RenderTexture : Texture
    {
        /// <summary>
        /// The depth argument, which sets the depth buffer bits in Unity, is ignored, and no pixels
        /// are stored.
        /// </summary>
        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>
        /// Setting this only stores the value; unlike Unity, nothing reads from it, and ReadPixels
        /// writes black whatever is active.
        /// </summary>
        public static RenderTexture active { get; set; }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }

        /// <summary>The pivot is given as a fraction of the rect and kept in pixels.</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            if (texture == null)
            {
                throw new ArgumentNullException(nameof(texture));
            }
            return new Sprite
            {
                texture = texture,
                rect = rect,
                pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
                pixelsPerUnit = pixelsPerUnit,
                name = texture.name
            };
        }
    }

    public class Renderer : Component
    {
        Material shared;
        bool instanced;

        public bool enabled = true;

        public Material sharedMaterial
        {
            get { return shared; }
            set { shared = value; instanced = false; }
        }

        /// <summary>The renderer's own copy of its material, made on first use.</summary>
        public Material material
        {
            get
            {
                if (!instanced)
                {
                    shared = shared == null ? new Material((Shader)null) : new Material(shared);
                    instanced = true;
                }
                return shared;
            }
            set { sharedMaterial = value; }
        }

        public virtual Bounds bounds { get { return transform.WorldBox(Vector3.zero, Vector3.zero); } }

        internal override Component CloneFor(GameObject go)
        {
            var c = (Renderer)base.CloneFor(go);
            c.instanced = false;
            return c;
        }
    }

    /// <summary>A renderer of the engine's default cube: a unit box about the object's position.</summary>
    public class MeshRenderer : Renderer
    {
        /// <summary>
        /// Unlike Unity, which takes a MeshRenderer's bounds from its mesh, every MeshRenderer here
        /// gets this unit box.
        /// </summary>
        public override Bounds bounds { get { return transform.WorldBox(Vector3.one * -0.5f, Vector3.one * 0.5f); } }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;

        /// <summary>The sprite's size is its pixels over pixels-per-unit, placed by its pivot.</summary>
        public override Bounds bounds
        {
            get
            {
                if (sprite == null)
                {
                    return base.bounds;
                }
                Vector3 min = new Vector3(-sprite.pivot.x, -sprite.pivot.y, 0) / sprite.pixelsPerUnit;
                return transform.WorldBox(min, min + new Vector3(sprite.rect.width, sprite.rect.height, 0) / sprite.pixelsPerUnit);
            }
        }
    }

    public class LineRenderer : Renderer
    {
        Vector3[] positions = new Vector3[2];
        public float startWidth = 1f, endWidth = 1f;

        public int positionCount
        {
            get { return positions.Length; }
            set { Array.Resize(ref positions, value); }
        }

        public void SetWidth(float start, float end)
        {
            startWidth = start;
            endWidth = end;
        }

        public void SetVertexCount(int count)
        {
            positionCount = count;
        }

        public void SetPosition(int index, Vector3 position)
        {
            positions[index] = position;
        }

        public Vector3 GetPosition(int index)
        {
            return positions[index];
        }

        internal override Component CloneFor(GameObject go)
        {
            var c = (LineRenderer)base.CloneFor(go);
            c.positions = (Vector3[])positions.Clone();
            return c;
        }
    }

    public class TextMesh : Component
    {
        public string text = "";
    }

    public class Light : Behaviour
    {
    }

    public class Camera : Behaviour
    {
        float? _aspect;

        public float fieldOfView = 60f;
        public bool orthographic;
        public float orthographicSize = 5f;
        public int cullingMask = -1;
        public RenderTexture targetTexture;

        public float aspect
        {
            get { return _aspect ?? (float)Screen.width / Screen.height; }
            set { _aspect = value; }
        }

        /// <summary>The enabled camera tagged MainCamera.</summary>
        public static Camera main
        {
            get
            {
                return GameObject.FindGameObjectsWithTag("MainCamera").Select(go => go.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled);
            }
        }

        /// <summary>Nothing is drawn here.</summary>
        public void Render()
        {
        }

        /// <summary>A screen point in pixels, z units before the camera, to the world.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float halfHeight = orthographic ? orthographicSize : Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * position.z;
            float halfWidth = halfHeight * aspect;
            var local = new Vector3((position.x / Screen.width * 2f - 1f) * halfWidth, (position.y / Screen.height * 2f - 1f) * halfHeight, position.z);
            return transform.position + transform.rotation * local;
        }
    }

    public static class Screen
    {
        /// <summary>
        /// These are settable here, with a fixed 1920×1080 default, whereas Unity's Screen.width
        /// and height are read-only and report the real window.
        /// </summary>
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    public static class ScreenCapture
    {
        /// <summary>Writes a blank screen-sized PNG, since nothing is drawn here.</summary>
        public static void CaptureScreenshot(string filename)
        {
            // The file is written at once, while Unity writes it at the end of the frame.
            File.WriteAllBytes(filename, new Texture2D(Screen.width, Screen.height).EncodeToPNG());
        }
    }

    public class AudioClip : Object
    {
    }

    /// <summary>Sounds played are kept in Engine.Sounds.</summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool playOnAwake = true;

        public bool isPlaying { get; private set; }

        /// <summary>
        /// isPlaying stays true until Stop, whereas Unity clears it when the clip ends.
        /// </summary>
        public void Play()
        {
            isPlaying = true;
            if (clip != null)
            {
                Engine.Sounds.Add(clip);
            }
        }

        public void Stop()
        {
            isPlaying = false;
        }

        public void PlayOneShot(AudioClip clip)
        {
            if (clip != null)
            {
                Engine.Sounds.Add(clip);
            }
        }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position)
        {
            if (clip != null)
            {
                Engine.Sounds.Add(clip);
            }
        }
    }

    public class Animator : Behaviour
    {
        /// <summary>No animation runs here.</summary>
        public void Play(string stateName)
        {
        }
    }
}
