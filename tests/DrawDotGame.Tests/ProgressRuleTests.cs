/*
 * Checks the game's progress rules through the Play harness. Each test opens a session from a save
 * written as JSON, drives it with scripted strokes, clicks, contacts and waits, and then reads
 * back manager state, PlayerPrefs, scenes and UI objects. Sessions sit in using blocks, so each
 * one is disposed before the next one opens.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using _DrawDotGame.Scripts.Arguments;
using _DrawDotGame.Scripts.Gameplay.Obstacle;
using _DrawDotGame.Scripts.LevelEditor;
using AlriLin.DI;
using AlriLin.Procedure.Scene;
using AlriLin.Tools;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace DrawDotGame.Tests
{
    /// <summary>The rules of packs and unlocking, saved stars, navigation, tutorials and the JSON the game keeps.</summary>
    public class ProgressRuleTests
    {
        /// <summary>
        /// Builds a save whose AllLevelStars value is itself an escaped JSON object for levels 1 to
        /// 23, giving three stars up to upTo and zero after, so Stars(15) holds 45 stars.
        /// </summary>
        private static string Stars(int upTo) =>
            "{\"AllLevelStars\": \"{" + string.Join(",", Enumerable.Range(1, 23).Select(l => $"\\\"{l}\\\":{(l <= upTo ? 3 : 0)}")) + "}\"}";

        [Fact]
        public void Packs_OneAndTwoAreFree_PackNNeeds24StarsPerPackBeforeIt_AndALevelOpensAfterAClearedOne_UpToTheLast()
        {
            // Clearing level 23, the last one, and pressing Next must keep the game on level 23.
            using (var last = Play.Level(23))
            {
                last.Stroke(-1f, 0f, 1f, 0f);
                last.Do("contact Character(Clone)#1 Character(Clone)#2", "wait 2.6", "click Next", "wait 1.5");
                Assert.Equal(23, Play.Game.CurrentLevelData.levelNumber);
            }

            // 45 stars open pack 2 but not pack 3, and clearing level 20 with three stars brings
            // the total to 48, which opens pack 3 while pack 4 stays shut.
            using var play = new Play(Stars(15));
            Assert.True(_DrawDotGame.Scripts.Manager.UnlockManager.IsUnlockedPack(2));
            Assert.False(_DrawDotGame.Scripts.Manager.UnlockManager.IsUnlockedPack(3));
            LevelManager.LevelClear(20, 3);
            Assert.True(_DrawDotGame.Scripts.Manager.UnlockManager.IsUnlockedPack(3));
            Assert.False(_DrawDotGame.Scripts.Manager.UnlockManager.IsUnlockedPack(4));

            // The last pack is cut at level 23, so it holds only 21 to 23, and the two-argument
            // form given 20 and 23 yields the same levels 11 to 20 as pack 2.
            var lastPack = new LevelPackArgument(3, 3, 23);
            Assert.Equal(new[] { 21, 22, 23 }, lastPack.GetPackInLevels());
            Assert.Equal(Enumerable.Range(11, 10), new LevelPackArgument(2, 3, 23).GetPackInLevels());
            Assert.Equal(Enumerable.Range(11, 10), new LevelPackArgument(20, 23).GetPackInLevels());
            // Level 22 stays shut because 21 has no stars, while 16 opens because 15 has them.
            Assert.True(_DrawDotGame.Scripts.Manager.UnlockManager.IsUnlockedLevel(lastPack, 21));
            Assert.False(_DrawDotGame.Scripts.Manager.UnlockManager.IsUnlockedLevel(lastPack, 22));
            Assert.True(_DrawDotGame.Scripts.Manager.UnlockManager.IsUnlockedLevel(new LevelPackArgument(2, 3, 23), 16));
        }

        [Fact]
        public void Stars_AreKeptOnlyWhenBetter_AndLevelsMissingFromTheSaveStartAtZero()
        {
            // The save lists only level 1, so level 23 reads zero. A one-star clear keeps the two
            // stars, a three-star clear replaces them, and the rewritten save then lists level 2
            // with zero.
            using var play = new Play("{\"AllLevelStars\": \"{\\\"1\\\":2}\"}");
            Assert.Equal(0, LevelManager.GetLevelStars(23));
            LevelManager.LevelClear(1, 1);
            Assert.Equal(2, LevelManager.GetLevelStars(1));
            LevelManager.LevelClear(1, 3);
            Assert.StartsWith("{\"1\":3,\"2\":0", PlayerPrefs.GetString(LevelManager.ALL_LEVEL_STARS_KEY));
            Assert.Equal(3, LevelManager.GetTotalStarsCount());
        }

        [Fact]
        public void Navigation_RunsBeforeAndDo_ThenReplacesTheContentScene_ThenRunsAfter()
        {
            using var play = new Play();
            var seen = new List<string>();
            var sequence = Container.BindToManager<SceneFlow>().NavigationService.SceneLoadingSequence;
            // Defer reads the scene name when the step is subscribed, not when the handler builds
            // it, so each entry shows the scene active while that step runs.
            IObservable<Unit> Record(string step) => Observable.Defer(() =>
            {
                seen.Add($"{step} {SceneManager.GetActiveScene().name}");
                return Observable.ReturnUnit();
            });
            sequence.Before.Recieve(_ => Record("before"));
            sequence.Do.Recieve(_ => Record("do"));
            sequence.After.Recieve(_ => Record("after"));

            // Before and Do run while Home is active and After runs in LevelPack, and Header stays
            // loaded once Home is gone.
            play.Do("wait 0.1", "click Level", "wait 1.5");
            Assert.Equal(new[] { "before Home", "do Home", "after LevelPack" }, seen);
            Assert.True(SceneManager.GetSceneByName("Header").isLoaded);
            Assert.False(SceneManager.GetSceneByName("Home").IsValid());
        }

        [Fact]
        public void Tutorials_PickAnyPairFrom12To20_AndStayAwayWhenTurnedOffOrDeclined()
        {
            using (var play = Play.Level(12))
            {
                Assert.StartsWith("TutorialGood_", Play.Get<RawImage>("Good").texture.name);
            }

            // NoMoreDisplay set to 1 in the save keeps the tutorial window away.
            using (var play = Play.Level(3, ", \"NoMoreDisplay\": 1"))
            {
                Assert.False(Play.Exists("UsefulWindow(Clone)"));
            }

            using (var play = new Play("{\"LAST_SELECTED_LEVEL\": 3}"))
            {
                play.Do("wait 0.1");
                // The setting is turned off after the opening wait, just before Start.
                LevelManager.TutorialSettings.IsEnable = false;
                play.Do("click Start", "wait 1.5");
                Assert.False(Play.Exists("UsefulWindow(Clone)"));
            }
        }

        [Fact]
        public void LevelData_AndObstacleSettings_RoundTripThroughJson()
        {
            using var play = new Play();
            // Level 6 must give identical JSON after a FromJson and ToJson pass, and its Lift
            // entry, applied to a new Lift, must come back with both vectors and the animation
            // value.
            var level = LevelManager.LoadLevelDataFromResource(6);
            var json = JsonUtility.ToJson(level);
            Assert.Equal(json, JsonUtility.ToJson(JsonUtility.FromJson<LevelData>(json)));

            var lift = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Obstacles/Lift")).GetComponent<Lift>();
            lift.ApplyJson(level.listObstacleData.Single(o => o.id == "Lift").IndividualJson);
            Assert.Contains("\"Vectors\":[{\"x\":-2.0,\"y\":0.0},{\"x\":2.0,\"y\":0.0}]", lift.JsonData);
            Assert.Contains("\"Animation\":1", lift.JsonData);
        }

        [Fact]
        public void MiniJson_GivesObjectsAsDictionaries_WholeNumbersAsLong_AndNullForBrokenText()
        {
            // Whole numbers come back as long, fractions as double and arrays as List<object>,
            // cut-off text gives null, and integer keys are written as strings.
            var value = (IDictionary<string, object>)MiniJson.Deserialize("{\"a\":1,\"b\":[1.5,\"x\"],\"c\":{\"d\":true}}");
            Assert.Equal(1L, value["a"]);
            Assert.Equal(new List<object> { 1.5, "x" }, value["b"]);
            Assert.Equal(true, ((IDictionary<string, object>)value["c"])["d"]);
            Assert.Null(MiniJson.Deserialize("{\"a\":"));
            Assert.Equal("{\"1\":3}", MiniJson.Serialize(new Dictionary<int, int> { [1] = 3 }));
        }
    }
}
