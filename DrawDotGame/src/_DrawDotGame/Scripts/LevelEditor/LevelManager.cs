/*
 * Keeps per-level star counts and reads level definitions stored as one JSON object per entry in a
 * semicolon-separated text resource. Star counts are loaded into a static dictionary on first
 * access: from a JSON string in PlayerPrefs if one exists, otherwise from legacy per-level keys,
 * otherwise as zero for every level in the resource. `LevelClear` only ever raises a level's
 * stars, and each raise writes the whole dictionary back as JSON and deletes any legacy keys. The
 * level count is read from the resource once and cached. The class also stores the selected level
 * in PlayerPrefs and lazily loads the coin key table.
 */
using AlriLin.Tools;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using _DrawDotGame.Scripts.Gameplay;
using UniRx;
using UnityEngine;
using _DrawDotGame.Scripts.ScriptableObjects;

namespace _DrawDotGame.Scripts.LevelEditor
{
    public static class LevelManager
    {
        private const string LEVELSOLVED_KEY = "LevelSolved";

        public static readonly string ALL_LEVEL_STARS_KEY = "AllLevelStars";
        private const string CURRNETSELECTEDLEVEL_KEY = "CurrentSelectedLevel";

        public const int SSWidth = 320;
        public const int SSHeight = 568;

        /// <summary>
        /// Used as the depth-buffer bit count for the render texture that `ScreenshotManager`
        /// creates.
        /// </summary>
        public const int BitType = 16;

        public static TutorialImageSetSettings TutorialSettings =
                new TutorialImageSetSettings(true, new TutorialLevels(3, 11),
                    new TutorialLevels(12, 20));

        private static LevelCoinKeysTable _levelCoinKeysTable;

        private static readonly Dictionary<int, int> _AllLevelStars =
            new Dictionary<int, int>();

        /// <summary>
        /// The cache is filled once. A non-empty dictionary is returned as is, so the loading paths
        /// below run only while it is still empty.
        /// </summary>
        private static Dictionary<int, int> AllLevelStars
        {
            get
            {
                if (0 < _AllLevelStars.Count)
                {
                    return _AllLevelStars;
                }

                if (PlayerPrefs.HasKey(ALL_LEVEL_STARS_KEY))
                {
                    var stars = PlayerPrefs.GetString(ALL_LEVEL_STARS_KEY);
                    var levelStars = MiniJson.Deserialize(stars) as IDictionary<string, object>;

                    foreach (var levelStar in levelStars)
                    {
                        // MiniJson gives keys as strings and numbers as `long`, so the key is
                        // parsed back to an int and the value is unboxed to `long` before
                        // narrowing.
                        _AllLevelStars.Add(int.Parse(levelStar.Key), (int)(long)levelStar.Value);
                    }

                    // Adds zero-star entries for levels the resource gained after the save. For
                    // example, with 20 saved entries and 25 levels, entries 21 to 25 are added.
                    // This assumes the saved keys run from 1 to the saved count.
                    if (levelStars.Count != TotalLevelCountFromResource)
                    {
                        for (var i = levelStars.Count + 1; i <= TotalLevelCountFromResource; i++)
                        {
                            _AllLevelStars.Add(i, 0);
                        }
                    }
                }
                else
                {
                    var isLegacySaveExist = false;
                    // Legacy data counts as present if any key from "LevelSolved_1" to
                    // "LevelSolved_11" exists.
                    for (var i = 1; i <= 11; i++)
                    {
                        isLegacySaveExist = PlayerPrefs.HasKey(string.Format("{0}_{1}", LEVELSOLVED_KEY, i));
                        if (isLegacySaveExist)
                        {
                            break;
                        }
                    }

                    if (isLegacySaveExist)
                    {
                        var levelCount = TotalLevelCountFromResource;
                        for (var i = 1; i <= levelCount; i++)
                        {
                            // Every level up to the resource count gets a value, and a missing
                            // legacy key reads as 0 stars.
                            _AllLevelStars.Add(i,
                                PlayerPrefs.GetInt(string.Format("{0}_{1}", LEVELSOLVED_KEY, i), 0));
                        }
                    }
                    else
                    {
                        var levelCount = TotalLevelCountFromResource;
                        for (var i = 1; i <= levelCount; i++)
                        {
                            _AllLevelStars.Add(i, 0);
                        }
                    }
                }

                return _AllLevelStars;
            }
        }

        public static int CurrentSelectLevel
        {
            get
            {
                // `GetInt` returns 0 when nothing has been stored.
                return PlayerPrefs.GetInt(CURRNETSELECTEDLEVEL_KEY);
            }
            set
            {
                PlayerPrefs.SetInt(CURRNETSELECTEDLEVEL_KEY, value);
            }
        }

        #region Design

        private static string JsonPathForFile
        {
            get { return _JsonPath(true); }
        }

        private static string JsonPathForResource
        {
            get { return _JsonPath(false); }
        }

        /// <summary>
        /// Edit mode uses a project file path read through System.IO. Otherwise the path is a
        /// Resources path without its extension.
        /// </summary>
        private static string _JsonPath(bool editMode)
        {
            return editMode
                ? "Assets/_DrawDotGame/Resources/Json/LevelsData.json"
                : "Json/LevelsData";
        }

        public static LevelData LoadLevelDataFromResource(int level)
        {
            // Parses every entry on each call and returns null when no entry has that
            // `levelNumber`.
            return LoadLevelDataFromResource().FirstOrDefault(d => d.levelNumber == level);
        }

        public static IEnumerable<LevelData> LoadLevelDataFromResource()
        {
            return _LoadLevelData(false);
        }

        private static IEnumerable<LevelData> _LoadLevelData(bool editMode)
        {
            return _LoadJson(editMode)
                .Select(JsonUtility.FromJson<LevelData>);
        }

        private static IEnumerable<string> LoadJsonFromResource()
        {
            return _LoadJson(false);
        }

        /// <summary>
        /// Resource text is split on ';' into entries. File mode reads one entry per line and trims
        /// a trailing ';'. Empty strings are dropped in both modes, so a trailing separator adds no
        /// entry.
        /// </summary>
        private static IEnumerable<string> _LoadJson(bool editMode)
        {
            IEnumerable<string> levels;
            if (!editMode)
            {
                levels = Resources.Load<TextAsset>(JsonPathForResource).ToString()
                    .Split(';')
                    .AsEnumerable();
            }
            else
            {
                if (!File.Exists(JsonPathForFile))
                {
                    return Enumerable.Empty<string> ();
                }

                levels = File.ReadLines(JsonPathForFile)
                    .Select(s => s.TrimEnd(';'));
            }

            return levels.Where(s => !string.IsNullOrEmpty(s));
        }

        public static List<StageCoinData> StageCoinDatas
        {
            get
            {
                // The table asset is loaded at most once and then reused from the static field.
                if (_levelCoinKeysTable == null)
                {
                    _levelCoinKeysTable = Resources.Load<LevelCoinKeysTable>("Tables/LevelCoinKeysTable");
                }
                return _levelCoinKeysTable.StageCoinDatas;
            }
        }

        public static bool IsShowHintDefaultWithGamePlay(int loadLevel)
        {
            // The hint starts visible only if the level's data marks it visible and the level has
            // no stars yet.
            return LoadLevelDataFromResource(loadLevel).hintData.visible && !IsLevelCleared(loadLevel);
        }
        #endregion

        /// <summary>
        /// -1 marks the count as not yet computed.
        /// </summary>
        private static int _totalLevelCount = -1;

        public static int TotalLevelCountFromResource
        {
            get { return _GetTotalLevelCount(false); }
        }

        private static int _GetTotalLevelCount(bool editMode)
        {
            // Edit mode counts on every call and never reads or writes the cache.
            if (editMode)
            {
                return _LoadJson(editMode).Count();
            }
            if (0 >= _totalLevelCount)
            {
                _totalLevelCount = _LoadJson(editMode).Count();
            }
            return _totalLevelCount;
        }

        #region Finish
        public static int GetLevelStars(int levelNumber)
        {
            // Indexes the star dictionary directly, so a level number with no entry throws
            // `KeyNotFoundException`.
            return AllLevelStars[levelNumber];
        }

        public static bool IsLevelCleared(int levelNumber)
        {
            return 0 < GetLevelStars(levelNumber);
        }

        public static void LevelClear(int levelNumber, int stars)
        {
            // Only an improvement is stored. Replaying a level for equal or fewer stars changes
            // nothing and skips the save.
            if (GetLevelStars(levelNumber) < stars)
            {
                AllLevelStars[levelNumber] = stars;

                SaveAllStars();
            }
        }

        private static void SaveAllStars()
        {
            // Serializes the backing field directly. It is already loaded because `GetLevelStars`
            // was called through `AllLevelStars` first.
            var starsJson = MiniJson.Serialize(_AllLevelStars);

            PlayerPrefs.SetString(ALL_LEVEL_STARS_KEY, starsJson);

            RemoveOldStarsData();
        }

        private static void RemoveOldStarsData()
        {
            // Legacy keys are detected by the key for level 1. If it exists, keys 1 through the
            // level count are deleted synchronously as `Observable.Range` emits them.
            if (PlayerPrefs.HasKey(string.Format("{0}_{1}", LEVELSOLVED_KEY, 1)))
            {
                Observable.Range(1, TotalLevelCountFromResource)
                    .Select(i => string.Format("{0}_{1}", LEVELSOLVED_KEY, i))
                    .Subscribe(PlayerPrefs.DeleteKey);
            }
        }

        public static int GetTotalStarsCount()
        {
            return AllLevelStars.Values.Sum();
        }
        #endregion Finish
    }
}
