// Stand-in for Unity's player services: Time, Input, Screen, Application, Debug, PlayerPrefs, JsonUtility,
// Resources, LayerMask, attributes. Members marked "host-only" are the stand-in's own.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using UnityEngine.U2D;

namespace UnityEngine
{
    public static class Time
    {
        public static float timeScale { get; set; } = 1f;
        public static float deltaTime { get; private set; }
        /// <summary>
        /// Unlike Unity's fixedDeltaTime, which is a fixed step that scripts may set, this one has
        /// no public setter, and BeginFrame sets it to each frame's scaled deltaTime.
        /// </summary>
        public static float fixedDeltaTime { get; private set; } = Runtime.FrameSeconds;
        public static float time { get; private set; }
        public static int frameCount { get; private set; }

        internal static void BeginFrame(float seconds)
        {
            frameCount++;
            deltaTime = fixedDeltaTime = seconds * timeScale;
            time += deltaTime;
        }

        internal static void Reset()
        {
            timeScale = 1f;
            deltaTime = time = 0f;
            frameCount = 0;
        }
    }

    public static class Input
    {
        private static bool _held, _wasHeld, _up;

        public static Vector3 mousePosition { get; private set; }

        /// <summary>
        /// Only button 0 is tracked, so buttons 1 and 2 always read as not held and not released
        /// here, while Unity reports the right and middle buttons.
        /// </summary>
        public static bool GetMouseButton(int button) => button == 0 && _held;
        public static bool GetMouseButtonUp(int button) => button == 0 && _up;

        /// <summary>Host-only: where the pointer is (screen pixels) and whether button 0 is held for the next frame.</summary>
        public static void SetMouse(Vector2 position, bool held)
        {
            mousePosition = position;
            _held = held;
        }

        internal static void BeginFrame()
        {
            _up = !_held && _wasHeld;
            _wasHeld = _held;
        }
    }

    public static class Screen
    {
        public static int width { get; private set; } = 750;
        public static int height { get; private set; } = 1334;

        /// <summary>
        /// The new size applies at once and the fullscreen flag is ignored, whereas Unity switches
        /// the resolution when the current frame ends.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
        }
    }

    public enum RuntimePlatform { IPhonePlayer = 8, Android = 11 }

    public enum KeyCode { None = 0 }

    public static class Application
    {
        private static string _persistentDataPath;

        /// <summary>The setter is host-only: the host names the save folder.</summary>
        public static string persistentDataPath
        {
            get => _persistentDataPath;
            set
            {
                _persistentDataPath = value;
                Directory.CreateDirectory(value);
                PlayerPrefs.Reload();
            }
        }

        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static RuntimePlatform platform => RuntimePlatform.Android;

        /// <summary>As the player does on quitting, the preferences are written out.</summary>
        public static void Quit() => PlayerPrefs.Save();
    }

    /// <summary>Writes to Player.log in the save folder, as a player build does; exceptions also go to stderr.</summary>
    public static class Debug
    {
        public static bool isDebugBuild => false;

        public static void Log(object message) => Write("Log", message);
        public static void LogError(object message) => Write("Error", message);

        public static void LogException(Exception exception)
        {
            Runtime.Exceptions.Add(exception);
            Console.Error.WriteLine(exception);
            Write("Exception", exception);
        }

        private static void Write(string kind, object message)
        {
            // Until persistentDataPath is set, Log and LogError messages are dropped, whereas
            // Unity always logs them. LogException still reaches stderr.
            if (Application.persistentDataPath != null)
            {
                File.AppendAllText(Path.Combine(Application.persistentDataPath, "Player.log"), $"[{kind}] {message}\n");
            }
        }
    }

    /// <summary>Kept in memory; Save writes them to PlayerPrefs.json in persistentDataPath, read back on the next start.</summary>
    public static class PlayerPrefs
    {
        private static Dictionary<string, object> _values;

        private static string FilePath =>
            Application.persistentDataPath == null ? null : Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        private static Dictionary<string, object> Values => _values ??= Read();

        private static Dictionary<string, object> Read()
        {
            if (FilePath == null || !File.Exists(FilePath)) return new Dictionary<string, object>();
            return JObject.Parse(File.ReadAllText(FilePath)).Properties()
                .ToDictionary(p => p.Name, p => p.Value.Type == JTokenType.Integer ? (object)(int)p.Value : (string)p.Value);
        }

        internal static void Reload() => _values = null;

        /// <summary>Host-only: every key with its value, as the host's "prefs" command prints them.</summary>
        public static IEnumerable<KeyValuePair<string, object>> All() => Values.ToList();

        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public static void SetInt(string key, int value) => Values[key] = value;
        public static void SetString(string key, string value) => Values[key] = value;
        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static void DeleteKey(string key) => Values.Remove(key);

        public static void Save()
        {
            if (FilePath != null) File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values, Formatting.Indented));
        }
    }

    /// <summary>Unity's rules, handed on to Newtonsoft.Json: fields only, enums as numbers, callbacks honoured.</summary>
    public static class JsonUtility
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            ContractResolver = new FieldResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
        };

        public static string ToJson(object obj) => obj == null ? "" : JsonConvert.SerializeObject(obj, Settings);

        public static T FromJson<T>(string json) => string.IsNullOrEmpty(json) ? default : JsonConvert.DeserializeObject<T>(json, Settings);

        public static void FromJsonOverwrite(string json, object objectToOverwrite) => JsonConvert.PopulateObject(json, objectToOverwrite, Settings);

        private sealed class FieldResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType) =>
                Runtime.SerializedFields(objectType, false).Cast<MemberInfo>().ToList();

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var property = base.CreateProperty(member, memberSerialization);
                property.Readable = property.Writable = true;
                return property;
            }

            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                var contract = base.CreateObjectContract(objectType);
                if (objectType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null
                    && !objectType.IsValueType)
                {
                    contract.DefaultCreator = () => RuntimeHelpers.GetUninitializedObject(objectType);
                    contract.DefaultCreatorNonPublic = false;
                }
                if (typeof(ISerializationCallbackReceiver).IsAssignableFrom(objectType))
                {
                    contract.OnSerializingCallbacks.Add((o, _) => ((ISerializationCallbackReceiver)o).OnBeforeSerialize());
                    contract.OnDeserializedCallbacks.Add((o, _) => ((ISerializationCallbackReceiver)o).OnAfterDeserialize());
                }
                return contract;
            }
        }
    }

    public class TextAsset : Object
    {
        public TextAsset(string text) => this.text = text;

        public string text { get; }

        public override string ToString() => text;
    }

    public class AsyncOperation : YieldInstruction
    {
        private Action<AsyncOperation> _completed;

        public bool isDone { get; private set; }

        /// <summary>A handler added after completion is called at once, as in Unity.</summary>
        public event Action<AsyncOperation> completed
        {
            add
            {
                if (isDone) value(this);
                else _completed += value;
            }
            remove => _completed -= value;
        }

        internal void Finish()
        {
            isDone = true;
            _completed?.Invoke(this);
        }
    }

    public class ResourceRequest : AsyncOperation
    {
        internal ResourceRequest(Object asset)
        {
            this.asset = asset;
            Finish();
        }

        public Object asset { get; }
    }

    /// <summary>
    /// Loads from the game's Resources folder (Root, host-only) and from the prefabs the host registers:
    /// TextAsset (.json/.txt), ScriptableObject (.json), Texture2D and Sprite (.png), SpriteAtlas (a folder of .png).
    /// </summary>
    public static class Resources
    {
        internal static readonly Dictionary<(string, Type), Object> Cache = new Dictionary<(string, Type), Object>();
        private static string _root;

        public static string Root
        {
            get => _root;
            set
            {
                _root = value;
                Cache.Clear();
            }
        }

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));

        public static Object Load(string path, Type type)
        {
            if (Runtime.Prefabs.TryGetValue(path, out var prefab))
            {
                return type.IsInstanceOfType(prefab) ? prefab : prefab.GetComponent(type);
            }
            if (!Cache.TryGetValue((path, type), out var asset) || !asset)
            {
                asset = Read(Path.Combine(Root ?? "", path), type);
                if (asset) Cache[(path, type)] = asset;
            }
            return asset;
        }

        /// <summary>
        /// The request is already done when it is returned, so completed handlers run as soon as
        /// they are added. Unity's LoadAsync finishes on a later frame.
        /// </summary>
        public static ResourceRequest LoadAsync<T>(string path) where T : Object => new ResourceRequest(Load<T>(path));

        private static Object Read(string file, Type type)
        {
            var name = Path.GetFileName(file);
            if (type == typeof(TextAsset))
            {
                // Only .json and .txt files are found, while Unity also loads other text
                // extensions as a TextAsset, such as .bytes, .csv and .xml.
                var found = new[] { ".json", ".txt" }.Select(e => file + e).FirstOrDefault(File.Exists);
                return found == null ? null : new TextAsset(File.ReadAllText(found)) { name = name };
            }
            if (typeof(ScriptableObject).IsAssignableFrom(type) && File.Exists(file + ".json"))
            {
                var instance = ScriptableObject.CreateInstance(type);
                JsonUtility.FromJsonOverwrite(File.ReadAllText(file + ".json"), instance);
                instance.name = name;
                return instance;
            }
            if (type == typeof(SpriteAtlas) && Directory.Exists(file))
            {
                return new SpriteAtlas(Directory.GetFiles(file, "*.png").Select(p => LoadSprite(p)));
            }
            if (!File.Exists(file + ".png")) return null;
            if (type == typeof(Sprite)) return LoadSprite(file + ".png");
            return type.IsAssignableFrom(typeof(Texture2D)) ? Texture2D.FromPng(File.ReadAllBytes(file + ".png"), name) : null;
        }

        private static Sprite LoadSprite(string png)
        {
            var texture = Texture2D.FromPng(File.ReadAllBytes(png), Path.GetFileNameWithoutExtension(png));
            var sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero);
            sprite.name = texture.name;
            return sprite;
        }
    }

    internal static class Png
    {
        private static readonly uint[] Table = Enumerable.Range(0, 256).Select(n =>
        {
            var c = (uint)n;
            for (var k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
            return c;
        }).ToArray();

        public static (int width, int height) Size(byte[] png) =>
            png.Length < 24 ? (0, 0) : (BigEndian(png, 16), BigEndian(png, 20));

        private static int BigEndian(byte[] b, int i) => b[i] << 24 | b[i + 1] << 16 | b[i + 2] << 8 | b[i + 3];

        /// <summary>A valid, fully transparent RGBA image of the given size.</summary>
        public static byte[] Blank(int width, int height)
        {
            var output = new MemoryStream();
            output.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            var header = new byte[13];
            Put(header, 0, width);
            Put(header, 4, height);
            header[8] = 8;
            header[9] = 6;
            Chunk(output, "IHDR", header);
            var pixels = new MemoryStream();
            using (var zlib = new ZLibStream(pixels, CompressionLevel.Fastest, true))
            {
                zlib.Write(new byte[(width * 4 + 1) * height]);
            }
            Chunk(output, "IDAT", pixels.ToArray());
            Chunk(output, "IEND", new byte[0]);
            return output.ToArray();
        }

        private static void Put(byte[] b, int i, int value)
        {
            b[i] = (byte)(value >> 24);
            b[i + 1] = (byte)(value >> 16);
            b[i + 2] = (byte)(value >> 8);
            b[i + 3] = (byte)value;
        }

        private static void Chunk(Stream output, string type, byte[] data)
        {
            var body = System.Text.Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            var crc = body.Aggregate(0xFFFFFFFFu, (c, b) => Table[(c ^ b) & 0xFF] ^ (c >> 8)) ^ 0xFFFFFFFFu;
            var buffer = new byte[4];
            Put(buffer, 0, data.Length);
            output.Write(buffer);
            output.Write(body);
            Put(buffer, 0, (int)crc);
            output.Write(buffer);
        }
    }

    public struct LayerMask
    {
        private static readonly string[] Names = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI" };
        private static readonly Dictionary<int, string> ProjectLayers = new Dictionary<int, string>();

        public static int NameToLayer(string layerName)
        {
            var builtIn = Array.IndexOf(Names, layerName);
            return builtIn >= 0 ? builtIn : ProjectLayers.FirstOrDefault(p => p.Value == layerName, new KeyValuePair<int, string>(-1, null)).Key;
        }

        /// <summary>Host-only: the project's own layer names, as its tag manager holds them.</summary>
        public static void SetLayerName(int layer, string layerName) => ProjectLayers[layer] = layerName;
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class HeaderAttribute : Attribute
    {
        /// <summary>
        /// The text is discarded, whereas Unity's HeaderAttribute keeps it in its header field.
        /// </summary>
        public HeaderAttribute(string header) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string tooltip) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute
    {
        /// <summary>
        /// The bounds are discarded, whereas Unity's RangeAttribute keeps them in its min and max
        /// fields.
        /// </summary>
        public RangeAttribute(float min, float max) { }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public RequireComponent(Type type, Type type2 = null, Type type3 = null) { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string menuName { get; set; }
        public string fileName { get; set; }
    }
}
