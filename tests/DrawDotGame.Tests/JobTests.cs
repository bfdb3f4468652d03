using System.IO;
using System.Linq;
using _DrawDotGame.Scripts.Arguments;
using _DrawDotGame.Scripts.Gameplay;
using _DrawDotGame.Scripts.Gameplay.LevelDetail;
using _DrawDotGame.Scripts.Gameplay.Line;
using _DrawDotGame.Scripts.LevelEditor;
using _DrawDotGame.Scripts.Saving;
using _DrawDotGame.Scripts.Services;
using _DrawDotGame.Scripts.Ui;
using AlriLin.DI;
using AlriLin.Procedure.Scene;
using AlriLin.Semantic;
using Firebase.RemoteConfig;
using Game.Scripts.Ads;
using JALRERA.Manager.Analytics;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using CharacterController = _DrawDotGame.Scripts.Gameplay.Character.CharacterController;

namespace DrawDotGame.Tests
{
    /// <summary>One short test for each job of ../shared/JOBS.md, from the host's start.</summary>
    public class JobTests
    {
        private static SceneFlow Flow => Container.BindToManager<SceneFlow>();
        private static UserDatabase Database => Database<UserDatabase>.Instance;

        [Fact]
        public void Home_AppliesRemoteConfig_ShowsItsEntries_PlaysMusic_AndLevelOpensThePackOfTheLastLevel()
        {
            // With this seed the lottery asks AdMob first.
            using var play = new Play("{\"LAST_SELECTED_LEVEL\": 10}", seed: 2);
            play.Do("wait 0.1");

            Assert.Contains("\"Network\":\"AdMob\",\"Percentage\":100", FirebaseRemoteConfig.GetValue("ad_networks_proportion_Android").StringValue);
            Assert.NotSame(Play.SettingsAtStart, LevelManager.TutorialSettings);
            Assert.Equal(JsonUtility.ToJson(Play.SettingsAtStart), JsonUtility.ToJson(LevelManager.TutorialSettings));
            Assert.True(Play.Banner.Visible);
            Assert.True(Play.Exists("Shop") && Play.Exists("RemoveAd"));
            Assert.Equal(SoundManager.PlayingState.Playing, SoundManager.Instance.MusicState);

            play.Do("click Level", "wait 1.5");
            Assert.Equal("LevelPack", SceneManager.GetActiveScene().name);
            Assert.Equal(1, ((LevelPackArgument)Flow.NavigationService.LatestArgument).PackNumber);
        }

        [Fact]
        public void LevelPacks_ShowRangesStarsAndLocks_AndATileOpensItsPack()
        {
            // 48 stars in all: pack 3 needs (3 - 1) * 24.
            var stars = string.Join(",", Enumerable.Range(1, 23).Select(l => $"\"{l}\":{(l <= 16 ? 3 : 0)}"));
            using var play = new Play($"{{\"AllLevelStars\": \"{{{stars.Replace("\"", "\\\"")}}}\"}}");
            play.Do("wait 0.1", "click Level", "wait 1.5");

            Assert.Equal("21-23", Play.Get<Text>("Detail#3").text);
            Assert.Equal("30 / 30", Play.Get<Text>("Stars#1").text);
            Assert.Equal("18 / 30", Play.Get<Text>("Stars#2").text);
            Assert.Equal("0 / 9", Play.Get<Text>("Stars#3").text);
            Assert.False(Play.Exists("Lock"));

            play.Do("click LevelPack(Clone)#3", "wait 1.5");
            Assert.Equal("LevelDetail", SceneManager.GetActiveScene().name);
            Assert.Equal(new[] { "21", "22", "23" }, Object.FindObjectsOfType<LevelDetailPack>().Select(p => p.GetComponentInChildren<Text>().text));
        }

        [Fact]
        public void LevelDetail_ShowsEachLevel_AndOnlyAnUnlockedOnePlays()
        {
            using var play = new Play("{\"AllLevelStars\": \"{\\\"1\\\":2,\\\"2\\\":0}\", \"StageCoinRecord\": \"{\\\"_list\\\":[\\\"10-1\\\"]}\"}");
            play.Do("wait 0.1", "click Level", "wait 1.5", "click LevelPack(Clone)#1", "wait 1.5");

            Assert.Equal(10, Object.FindObjectsOfType<LevelDetailPack>().Length);
            Assert.Equal(new[] { true, true, false }, new[] { 1, 2, 3 }.Select(s => Play.Get<Toggle>($"Star{s}#1").isOn));
            Assert.Equal(0.5f, Play.Get<Image>("Coins#10").fillAmount);
            // Level 1 is cleared, so 1 and 2 are open; 3 onwards locked.
            Assert.Equal(8, Object.FindObjectsOfType<Image>().Count(i => i.name == "Lock"));

            play.Do("click LevelDetailPack(Clone)#3", "wait 1.5");
            Assert.Equal("LevelDetail", SceneManager.GetActiveScene().name);
            play.Do("click LevelDetailPack(Clone)#2", "wait 1.5");
            Assert.Equal("Game", SceneManager.GetActiveScene().name);
            Assert.Equal(2, Play.Game.CurrentLevelData.levelNumber);
        }

        [Fact]
        public void Playing_BuildsTheLevel_AndAStrokeBecomesAPhysicalLineThatReleasesBodies()
        {
            using var play = Play.Level(9);
            play.Do("click Close", "wait 0.1");
            var box = Play.Get<Rigidbody2D>("Box(Clone)");
            Assert.True(box.isKinematic);
            Assert.All(Object.FindObjectsOfType<CharacterController>(), c => Assert.True(c.Rigidbody2D.isKinematic));

            play.Stroke(-2f, 0f, 2f, 0f);

            var line = Object.FindObjectsOfType<DrawLine>().Single();
            Assert.Equal(RigidbodyType2D.Dynamic, line.GetComponent<Rigidbody2D>().bodyType);
            Assert.All(line.GetComponentsInChildren<BoxCollider2D>(), c => Assert.True(c.enabled));
            Assert.False(box.isKinematic);
            Assert.All(Object.FindObjectsOfType<CharacterController>(), c => Assert.False(c.Rigidbody2D.isKinematic));
            Assert.Equal(4f, Play.Game.DrawLineProperty.Value, 1);
            Assert.Equal(2, ((GameResultArgument)Play.Field(Play.Game, "_gameResultArgument")).ResultStars);
        }

        [Fact]
        public void Winning_KeepsTheResult_AndGameEndShowsItAndCreditsTheCoins()
        {
            using var play = Play.Level(2);
            play.Do("trigger Coin(Clone) Character(Clone)#1");
            play.Stroke(-1f, 0f, 1f, 0f);
            play.Do("contact Character(Clone)#1 Character(Clone)#2", "wait 0.1");

            Assert.Equal(3, LevelManager.GetLevelStars(2));
            Assert.Equal(3, GameManager.LastSelectedLevel);
            Assert.True(Database.StageCoinRecord.IsGot("2-1"));
            Assert.All(Object.FindObjectsOfType<Rigidbody2D>(), b => Assert.False(b.simulated));
            Assert.True(File.Exists(Path.Combine(play.Data, "2.png")));
            Assert.Equal(50, Database.CoinRecord.CoinCount.Value);

            play.Do("wait 2.5");
            Assert.Equal("GameEnd", SceneManager.GetActiveScene().name);
            Assert.Equal("Level 2", Play.Get<Text>("Level").text);
            Assert.Equal(55, Database.CoinRecord.CoinCount.Value);
            Assert.Equal(new[] { 2 }, Object.FindObjectOfType<KpiManager>().StageRecord.Levels);
            play.Do("click Next", "wait 1.5");
            Assert.Equal(3, Play.Game.CurrentLevelData.levelNumber);
        }

        [Fact]
        public void Losing_ToAnEnemy_RestartsTheLevelWithTheRetryCountRaised()
        {
            using var play = Play.Level(3);
            play.Do("click Close", "contact Character(Clone)#1 Character(Clone)#3", "wait 0.1");
            Assert.Equal(GameState.GameOver, Play.Game.GameStateProperty.Value);

            play.Do("wait 2");
            Assert.Equal(GameState.Playing, Play.Game.GameStateProperty.Value);
            Assert.Equal(1, ((GameRetryArgument)Flow.NavigationService.LatestArgument).RetryCount);
            Assert.Equal(3, Play.Game.CurrentLevelData.levelNumber);
        }

        [Fact]
        public void Hints_AreFreeOnLevelOne_TracedByThePencil_AndAPaidHintStaysFreeOnRetry()
        {
            using (var play = Play.Level(1))
            {
                Assert.Single(Object.FindObjectsOfType<HintLine>());
                Assert.False(Play.Exists("Hint"));
                play.Do("wait 0.2");
                Assert.NotNull(Object.FindObjectOfType<iTween>());
                play.Do("press 100 100", "wait 0.1");
                Assert.Null(Object.FindObjectOfType<iTween>());
            }

            using (var play = Play.Level(2, ", \"SGLIB_COINS\": 150"))
            {
                Assert.Empty(Object.FindObjectsOfType<HintLine>());
                play.Do("click Hint");
                Assert.Single(Object.FindObjectsOfType<HintLine>());
                Assert.Equal(50, Database.CoinRecord.CoinCount.Value);
                play.Do("place Character(Clone)#1 -20 0", "wait 2");
                Assert.Single(Object.FindObjectsOfType<HintLine>());
                Assert.Equal(50, Database.CoinRecord.CoinCount.Value);
                Assert.True(((GameRetryArgument)Flow.NavigationService.LatestArgument).UsingHint);
            }
        }
    }
}
