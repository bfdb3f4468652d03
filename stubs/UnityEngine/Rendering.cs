// Stand-in for Unity's camera, renderers, textures, sound, animation and particles: they keep the values set
// on them and draw or play nothing. The camera maps points orthographically from Screen's size.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public static Camera main => Runtime.Find<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera"));

        public float orthographicSize { get; set; } = 5f;
        public RenderTexture targetTexture { get; set; }

        private float HalfWidth => orthographicSize * Screen.width / Screen.height;

        /// <summary>
        /// The camera's rotation is not applied here or in WorldToViewportPoint; Unity's
        /// conversions follow the camera's full transform.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            var p = transform.position;
            return new Vector3(p.x + (position.x / Screen.width * 2f - 1f) * HalfWidth,
                p.y + (position.y / Screen.height * 2f - 1f) * orthographicSize, p.z + position.z);
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var p = transform.position;
            return new Vector3(((position.x - p.x) / HalfWidth + 1f) / 2f, ((position.y - p.y) / orthographicSize + 1f) / 2f, position.z - p.z);
        }

        /// <summary>
        /// Nothing is drawn, so targetTexture keeps its contents; Unity renders the camera's view
        /// into it.
        /// </summary>
        public void Render() { }
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public bool flipX { get; set; }
        public Vector2 size { get; set; } = Vector2.one;
    }

    public class SpriteMask : Renderer
    {
    }

    public class LineRenderer : Renderer
    {
        private List<Vector3> _positions = new List<Vector3>();

        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public bool loop { get; set; }

        public int positionCount
        {
            get => _positions.Count;
            set => _positions = Enumerable.Range(0, value).Select(i => i < _positions.Count ? _positions[i] : Vector3.zero).ToList();
        }

        public Vector3 GetPosition(int index) => _positions[index];
        public void SetPosition(int index, Vector3 position) => _positions[index] = position;

        public void SetPositions(Vector3[] positions)
        {
            for (var i = 0; i < Math.Min(positions.Length, _positions.Count); i++) _positions[i] = positions[i];
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        /// <summary>
        /// rect and pivot are ignored; Unity's sprite shows only the rect's part of the texture,
        /// placed around the given pivot.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, name = texture.name };
    }

    public enum TextureFormat { ARGB32 = 5 }

    public enum RenderTextureFormat { ARGB32 = 0 }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height) { }

        internal static Texture2D FromPng(byte[] png, string name)
        {
            var texture = new Texture2D(2, 2) { name = name };
            texture.LoadImage(png);
            return texture;
        }

        /// <summary>Takes the image's size; the pixels are not kept.</summary>
        public bool LoadImage(byte[] data)
        {
            var (w, h) = Png.Size(data);
            if (w <= 0 || h <= 0) return false;
            (width, height) = (w, h);
            return true;
        }

        /// <summary>Nothing is drawn, so this is a valid blank PNG of the texture's size.</summary>
        public byte[] EncodeToPNG() => Png.Blank(width, height);

        /// <summary>
        /// The body is empty; Unity copies pixels from the active RenderTexture into this texture
        /// here.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY) { }
        public void Apply() { }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.width = width;
            this.height = height;
        }

        public static RenderTexture active { get; set; }
    }

    public class Animator : Behaviour
    {
        private readonly Dictionary<string, bool> _parameters = new Dictionary<string, bool>();

        /// <summary>A trigger stays set: nothing here plays the state machine that would use it.</summary>
        public void SetTrigger(string name) => _parameters[name] = true;
        public void SetBool(string name, bool value) => _parameters[name] = value;
        public bool GetBool(string name) => _parameters.TryGetValue(name, out var value) && value;
    }

    public class AudioClip : Object
    {
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name };
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public bool mute { get; set; }
        public bool loop { get; set; }

        public void Play() { }
        public void Stop() { }
        public void Pause() { }
        public void UnPause() { }
        public void PlayOneShot(AudioClip clip, float volumeScale = 1f) { }
    }

    public class ParticleSystem : Component
    {
        public struct MainModule
        {
            private readonly ParticleSystem _system;

            internal MainModule(ParticleSystem system) => _system = system;

            public Color startColor
            {
                get => _system.StartColor;
                set => _system.StartColor = value;
            }

            public float startLifetimeMultiplier
            {
                get => _system.StartLifetime;
                set => _system.StartLifetime = value;
            }
        }

        internal Color StartColor = Color.white;
        internal float StartLifetime = 1f;

        public MainModule main => new MainModule(this);

        public void Play() { }
    }

    public class Canvas : Behaviour
    {
    }
}

namespace UnityEngine.U2D
{
    public class SpriteAtlas : Object
    {
        private readonly List<Sprite> _sprites;

        internal SpriteAtlas(IEnumerable<Sprite> sprites) => _sprites = sprites.ToList();

        public Sprite GetSprite(string name) => _sprites.FirstOrDefault(s => s.name == name);
    }
}
