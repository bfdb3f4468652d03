using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using _DrawDotGame.Scripts.Gameplay;
using _DrawDotGame.Scripts.LevelEditor;
using AlriLin.DI;
using Game.Scripts.Ads;
using Game.Scripts.Ads.Networks;
using Game.Scripts.Ads.Networks.Vendors;
using GoogleMobileAds.Api;
using DrawDot.Host;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DrawDotGame.Tests
{
    /// <summary>
    /// A new start of the game in a data folder of its own, driven through the host's commands.
    /// </summary>
    public sealed class Play : IDisposable
    {
        /// <param name="seed">The random numbers' seed, which decides the ad lottery.</param>
        public Play(string prefs = null, int? editLevel = null, int seed = 1)
        {
            Data = Path.Combine(Path.GetTempPath(), "drawdot-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Data);
            if (prefs != null) File.WriteAllText(Path.Combine(Data, "PlayerPrefs.json"), prefs);
            NewProcess(seed);
            Host = new GameHost(Data, editLevel);
            Host.Start();
        }

        public string Data { get; }
        public GameHost Host { get; }

        /// <summary>A start at Home, then Start: the Game scene with the level saved as last selected.</summary>
        public static Play Level(int level, string morePrefs = "")
        {
            var play = new Play($"{{\"LAST_SELECTED_LEVEL\": {level}{morePrefs}}}");
            play.Do("wait 0.1", "click Start", "wait 1.5");
            return play;
        }

        /// <summary>Runs the commands; none may print an error.</summary>
        public string Do(params string[] commands)
        {
            var output = string.Join("\n", commands.Select(Host.Execute).Where(o => o.Length > 0));
            Assert.DoesNotContain("error:", output);
            return output;
        }

        /// <summary>A stroke through points in world units of the Game scene (camera size 10 on 750x1334).</summary>
        public void Stroke(params float[] xy)
        {
            string At(int i) => string.Format(CultureInfo.InvariantCulture, "{0} {1}", (xy[i] / (10f * 750f / 1334f) + 1f) * 375f, (xy[i + 1] / 10f + 1f) * 667f);
            Do("press " + At(0));
            for (var i = 0; i < xy.Length; i += 2) Do("drag " + At(i));
            Do("lift " + At(xy.Length - 2));
        }

        public static T Get<T>(string name) => GameHost.Find(name).GetComponent<T>();

        public static GameManager Game => UnityEngine.Object.FindObjectOfType<GameManager>();

        public static AdManager Ads => Container.BindToManager<AdManager>();

        /// <summary>The SDK banner that AdMob shows.</summary>
        public static BannerView Banner => (BannerView)Field(((GoogleAds)Field(Ads.Distributor.AdNetworks.OfType<AdMob>().Single(), "_googleAds")).Banner, "Ad");

        public static object Field(object target, string name) =>
            target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target);

        public static bool Exists(string name) => GameObject.Find(name) != null;

        public void Dispose()
        {
            BillingStandIn.AnswerPaid = false;
            Directory.Delete(Data, true);
        }

        /// <summary>The tutorial settings the game started with.</summary>
        public static TutorialImageSetSettings SettingsAtStart { get; private set; }

        private static readonly string FirstTutorialSettings = JsonUtility.ToJson(LevelManager.TutorialSettings);

        /// <summary>What a new process would start with: the game's static state as first loaded.</summary>
        private static void NewProcess(int seed)
        {
            FieldInfo Static(Type type, string name) => type.GetField(name, BindingFlags.Static | BindingFlags.NonPublic);
            var levels = typeof(LevelManager);
            ((IDictionary)Static(levels, "_AllLevelStars").GetValue(null)).Clear();
            Static(levels, "_totalLevelCount").SetValue(null, -1);
            Static(levels, "_levelCoinKeysTable").SetValue(null, null);
            LevelManager.TutorialSettings = SettingsAtStart = JsonUtility.FromJson<TutorialImageSetSettings>(FirstTutorialSettings);
            Static(typeof(HomeScene), "_firstStart").SetValue(null, true);
            UnityEngine.Random.InitState(seed);
        }
    }
}
