using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace DrawDot.Host
{
    /// <summary>
    /// The Unity player's part: sets up the screen and folders, builds the prefabs and scenes, loads the first scene,
    /// then turns each command into input, reported contacts or frames, and prints what is asked.
    /// </summary>
    public sealed class GameHost
    {
        private static readonly Dictionary<string, int> Arguments = new Dictionary<string, int>
        {
            ["press"] = 2, ["drag"] = 2, ["lift"] = 2, ["click"] = 1, ["hold"] = 1, ["free"] = 1, ["toggle"] = 2,
            ["contact"] = 2, ["trigger"] = 2, ["leave"] = 2, ["place"] = 3, ["wait"] = 1, ["show"] = 0, ["prefs"] = 0, ["quit"] = 0,
        };

        private readonly string _dataPath;
        private readonly int? _editLevel;

        public GameHost(string dataPath, int? editLevel = null)
        {
            _dataPath = Path.GetFullPath(dataPath);
            _editLevel = editLevel;
        }

        public bool HasQuit { get; private set; }

        public void Start()
        {
            Runtime.Reset();
            Application.persistentDataPath = _dataPath;
            UnityEngine.Resources.Root = Path.Combine(AppContext.BaseDirectory, "Resources");
            Screen.SetResolution(750, 1334, false);
            LayerMask.SetLayerName(Prefabs.DeadLayer, "Dead");
            Prefabs.BuildAll();
            Scenes.AddAll(_editLevel);
            SceneManager.LoadScene(_editLevel.HasValue ? "Game" : "Home");
            Runtime.Step();
        }

        /// <summary>Carries out one command line; gives what it prints, or "error: ..." lines.</summary>
        public string Execute(string line)
        {
            var words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return "";
            var logged = Runtime.Exceptions.Count;
            string output;
            try
            {
                if (!Arguments.TryGetValue(words[0], out var count)) throw new ArgumentException($"unknown command '{words[0]}'");
                if (words.Length != count + 1) throw new ArgumentException($"{words[0]} takes {count} argument(s)");
                output = Run(words);
            }
            catch (Exception e)
            {
                output = "error: " + e.Message;
            }
            var errors = Runtime.Exceptions.Skip(logged).Select(e => $"error: {e.GetType().Name}: {e.Message}");
            return string.Join("\n", new[] { output }.Concat(errors).Where(s => s.Length > 0));
        }

        private string Run(string[] w)
        {
            switch (w[0])
            {
                case "press":
                case "drag":
                case "lift":
                    Input.SetMouse(new Vector2(Number(w[1]), Number(w[2])), w[0] != "lift");
                    break;
                case "click":
                    Widget<Button>(w[1]).onClick.Invoke();
                    break;
                case "hold":
                case "free":
                    var data = new PointerEventData(EventSystem.current);
                    foreach (var handler in Widget<Selectable>(w[1]).GetComponents<IEventSystemHandler>())
                    {
                        if (w[0] == "hold") (handler as IPointerDownHandler)?.OnPointerDown(data);
                        else (handler as IPointerUpHandler)?.OnPointerUp(data);
                    }
                    break;
                case "toggle":
                    Widget<Toggle>(w[1]).isOn = w[2] == "on";
                    break;
                case "contact":
                    Runtime.ReportCollision(Find(w[1]), Find(w[2]));
                    break;
                case "trigger":
                    var trigger = Find(w[1]);
                    if (!trigger.GetComponents<Collider2D>().Any(c => c.enabled)) throw new InvalidOperationException($"'{w[1]}' has no enabled collider");
                    Runtime.ReportTrigger(trigger, Find(w[2]));
                    break;
                case "leave":
                    Runtime.ReportExit(Find(w[1]), Find(w[2]));
                    break;
                case "place":
                    var target = Find(w[1]);
                    var position = new Vector2(Number(w[2]), Number(w[3]));
                    var body = target.GetComponent<Rigidbody2D>();
                    if (body != null) body.MovePosition(position);
                    else target.transform.position = position;
                    break;
                case "wait":
                    Runtime.Wait(Number(w[1]));
                    return "";
                case "show":
                    return Show();
                case "prefs":
                    return string.Join("\n", PlayerPrefs.All().OrderBy(p => p.Key, StringComparer.Ordinal)
                        .Select(p => $"{p.Key} = {Convert.ToString(p.Value, CultureInfo.InvariantCulture)}"));
                case "quit":
                    Application.Quit();
                    HasQuit = true;
                    return "";
            }
            Runtime.Step();
            return "";
        }

        private static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);

        private T Widget<T>(string name) where T : Selectable
        {
            var widget = Find(name).GetComponent<T>() ?? throw new InvalidOperationException($"'{name}' is no {typeof(T).Name}");
            if (!widget.interactable) throw new InvalidOperationException($"'{name}' is not interactable");
            return widget;
        }

        /// <summary>Every shown object of the scene with its depth: active ones, hierarchy order.</summary>
        private static IEnumerable<(GameObject go, int depth)> Objects(Scene scene)
        {
            IEnumerable<(GameObject, int)> Walk(GameObject go, int depth) =>
                go.activeSelf && go.hideFlags == HideFlags.None
                    ? new[] { (go, depth) }.Concat(go.transform.Cast<Transform>().SelectMany(c => Walk(c.gameObject, depth + 1)))
                    : Enumerable.Empty<(GameObject, int)>();
            return scene.GetRootGameObjects().SelectMany(r => Walk(r, 1));
        }

        private static IEnumerable<Scene> ScenesInOrder() =>
            Enumerable.Range(0, SceneManager.sceneCount).Select(SceneManager.GetSceneAt)
                .Concat(UnityEngine.Object.FindObjectsOfType<Transform>().Select(t => t.gameObject.scene))
                .Where(s => s.isLoaded).Distinct();

        /// <summary>"name", "path/to/name", either with "#k" for the k-th of that name.</summary>
        public static GameObject Find(string name)
        {
            var hash = name.LastIndexOf('#');
            var numbered = hash > 0 && int.TryParse(name.Substring(hash + 1), out _);
            var index = numbered ? int.Parse(name.Substring(hash + 1)) : 1;
            var path = numbered ? name.Substring(0, hash) : name;
            var parts = path.Split('/');
            bool Matches(Transform t) => parts.Reverse().All(part =>
            {
                var ok = t != null && t.name == part;
                t = t?.parent;
                return ok;
            });
            return ScenesInOrder().SelectMany(Objects).Select(o => o.go).Where(go => Matches(go.transform)).Skip(index - 1).FirstOrDefault()
                   ?? throw new InvalidOperationException($"no active object '{name}'");
        }

        /// <summary>Each loaded scene with its active objects: texts, toggles, buttons, sprites and positions.</summary>
        private static string Show()
        {
            var output = new StringBuilder();
            var scenes = ScenesInOrder().ToList();
            var totals = scenes.SelectMany(Objects).GroupBy(o => o.go.name).ToDictionary(g => g.Key, g => g.Count());
            var seen = new Dictionary<string, int>();
            foreach (var scene in scenes)
            {
                output.Append("scene ").Append(scene.name).AppendLine(scene == SceneManager.GetActiveScene() ? " (active)" : "");
                var objects = Objects(scene).ToList();
                for (var i = 0; i < objects.Count; i++)
                {
                    var (go, depth) = objects[i];
                    var number = seen[go.name] = seen.TryGetValue(go.name, out var n) ? n + 1 : 1;
                    var name = totals[go.name] > 1 ? $"{go.name}#{number}" : go.name;
                    var same = 1;
                    while (go.transform.childCount == 0 && i + same < objects.Count && objects[i + same].go.name == go.name
                           && objects[i + same].go.transform.parent == go.transform.parent && objects[i + same].go.transform.childCount == 0) same++;
                    if (same > 1)
                    {
                        seen[go.name] += same - 1;
                        name = $"{name}..#{number + same - 1}";
                        i += same - 1;
                    }
                    output.Append(' ', depth * 2).Append(name).AppendLine(Describe(go));
                }
            }
            return output.ToString().TrimEnd();
        }

        private static string Describe(GameObject go)
        {
            var parts = new List<string>();
            foreach (var text in go.GetComponents<Text>()) parts.Add($"\"{text.text}\"");
            foreach (var toggle in go.GetComponents<Toggle>()) parts.Add(toggle.isOn ? "[on]" : "[off]");
            foreach (var button in go.GetComponents<Button>()) parts.Add(button.interactable ? "[button]" : "[button disabled]");
            foreach (var image in go.GetComponents<Image>().Where(i => i.sprite != null)) parts.Add($"image={image.sprite.name}");
            foreach (var sprite in go.GetComponents<SpriteRenderer>().Where(r => r.sprite != null && r.enabled)) parts.Add($"sprite={sprite.sprite.name}");
            if (!(go.transform is RectTransform) && go.transform.position != Vector3.zero)
            {
                var p = go.transform.position;
                parts.Add(string.Format(CultureInfo.InvariantCulture, "at ({0:0.##}, {1:0.##})", p.x, p.y));
            }
            return parts.Count == 0 ? "" : " " + string.Join(" ", parts);
        }
    }
}
