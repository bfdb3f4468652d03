/*
 * Exercises each job of the game end to end. A test starts the host through Play: either from the
 * start screen with a prefs JSON, optionally with a seed or a level to edit, or directly in a
 * level through Play.Level. It drives the host with Do commands and strokes, then asserts on the
 * active scene, UI text, saved prefs, files written under play.Data and the argument the scene
 * flow last navigated with.
 */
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
using _DrawDotGame.Scripts.Ui.Screen;
using _DrawDotGame.Scripts.Gameplay.Character;
using AlriLin.Utilities;
using AlriLin.Utilities.Extends;
using UniRx;
using UnityEngine.Purchasing;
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
        /// <summary>
        /// Looked up in the container on every read; its NavigationService.LatestArgument tells
        /// what the last scene change was given.
        /// </summary>
        private static SceneFlow Flow => Container.BindToManager<SceneFlow>();
        private static UserDatabase Database => Database<UserDatabase>.Instance;

        [Fact]
        public void Home_AppliesRemoteConfig_ShowsItsEntries_PlaysMusic_AndLevelOpensThePackOfTheLastLevel()
        {
            // With this seed the lottery asks AdMob first.
            using var play = new Play("{\"LAST_SELECTED_LEVEL\": 10}", seed: 2);
            play.Do("wait 0.1");

            // The fetched remote config gives AdMob the whole Android share. The tutorial settings
            // are then an equal copy of those present at start, but not the same object.
            Assert.Contains("\"Network\":\"AdMob\",\"Percentage\":100", FirebaseRemoteConfig.GetValue("ad_networks_proportion_Android").StringValue);
            Assert.NotSame(Play.SettingsAtStart, LevelManager.TutorialSettings);
            Assert.Equal(JsonUtility.ToJson(Play.SettingsAtStart), JsonUtility.ToJson(LevelManager.TutorialSettings));
            Assert.True(Play.Banner.Visible);
            Assert.True(Play.Exists("Shop") && Play.Exists("RemoveAd"));
            Assert.Equal(SoundManager.PlayingState.Playing, SoundManager.Instance.MusicState);

            // Last selected level 10 opens pack 1; in the tests below, pack 1 lists ten levels and
            // pack 3 starts at level 21.
            play.Do("click Level", "wait 1.5");
            Assert.Equal("LevelPack", SceneManager.GetActiveScene().name);
            Assert.Equal(1, ((LevelPackArgument)Flow.NavigationService.LatestArgument).PackNumber);
        }

        [Fact]
        public void LevelPacks_ShowRangesStarsAndLocks_AndATileOpensItsPack()
        {
            // 48 stars in all: pack 3 needs (3 - 1) * 24.
            var stars = string.Join(",", Enumerable.Range(1, 23).Select(l => $"\"{l}\":{(l <= 16 ? 3 : 0)}"));
            // AllLevelStars is kept as a JSON string inside the prefs JSON, so the quotes of the
            // stars map are escaped. Levels 1 to 16 get 3 stars each and levels 17 to 23 get none.
            using var play = new Play($"{{\"LAST_SELECTED_LEVEL\": 21, \"AllLevelStars\": \"{{{stars.Replace("\"", "\\\"")}}}\"}}");
            play.Do("wait 0.1", "click Level", "wait 1.5");

            // Scrolled down two rows of the grid to pack 3, that of the last selected level.
            Assert.Equal(200f, Play.Get<RectTransform>("Content").anchoredPosition.y);
            // Pack 1 is levels 1 to 10, all with three stars, giving 30 of 30. Pack 2 has six
            // three-star levels, 11 to 16, giving 18 of 30. Pack 3 holds only levels 21 to 23,
            // giving 0 of 9.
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
            // Level 1 has 2 stars, level 2 has none, and coin 10-1 is already got.
            using var play = new Play("{\"AllLevelStars\": \"{\\\"1\\\":2,\\\"2\\\":0}\", \"StageCoinRecord\": \"{\\\"_list\\\":[\\\"10-1\\\"]}\"}");
            play.Do("wait 0.1", "click Level", "wait 1.5", "click LevelPack(Clone)#1", "wait 1.5");

            Assert.Equal(10, Object.FindObjectsOfType<LevelDetailPack>().Length);
            // Level 1's three star toggles show its 2 stars, and Coins#10 is half filled by its
            // one got coin.
            Assert.Equal(new[] { true, true, false }, new[] { 1, 2, 3 }.Select(s => Play.Get<Toggle>($"Star{s}#1").isOn));
            Assert.Equal(0.5f, Play.Get<Image>("Coins#10").fillAmount);
            // Level 1 is cleared, so 1 and 2 are open; 3 onwards locked.
            Assert.Equal(8, Object.FindObjectsOfType<Image>().Count(i => i.name == "Lock"));

            // A click on locked level 3 stays in LevelDetail, while open level 2 loads the game at
            // level 2.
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
            // Before any stroke the Box and every character are kinematic.
            Assert.True(box.isKinematic);
            Assert.All(Object.FindObjectsOfType<CharacterController>(), c => Assert.True(c.Rigidbody2D.isKinematic));

            // A 4-unit stroke becomes a dynamic body with its box colliders on. It releases the
            // Box and the characters, charges 4 of ink and leaves 2 stars.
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
            // Taking the coin, drawing, then bringing characters #1 and #2 together wins level 2.
            play.Do("contact Character(Clone)#1 Character(Clone)#2", "wait 0.1");

            Assert.Equal(3, LevelManager.GetLevelStars(2));
            Assert.Equal(3, GameManager.LastSelectedLevel);
            Assert.True(Database.StageCoinRecord.IsGot("2-1"));
            Assert.All(Object.FindObjectsOfType<Rigidbody2D>(), b => Assert.False(b.simulated));
            Assert.True(File.Exists(Path.Combine(play.Data, "2.png")));
            // At the win the coins are still 50; the 5 for the taken coin are credited once
            // GameEnd shows, making 55.
            Assert.Equal(50, Database.CoinRecord.CoinCount.Value);

            play.Do("wait 2.5");
            Assert.Equal("GameEnd", SceneManager.GetActiveScene().name);
            Assert.Equal("Level 2", Play.Get<Text>("Level").text);
            Assert.True(((GameResultArgument)Flow.NavigationService.LatestArgument).IsFirstWin);
            Assert.Equal(55, Database.CoinRecord.CoinCount.Value);
            Assert.Equal(new[] { 2 }, Object.FindObjectOfType<KpiManager>().StageRecord.Levels);
            play.Do("click Next", "wait 1.5");
            Assert.Equal(3, Play.Game.CurrentLevelData.levelNumber);
        }

        [Fact]
        public void Losing_ToAnEnemy_RestartsTheLevelWithTheRetryCountRaised()
        {
            using var play = Play.Level(3);
            // Touching the enemy ends the game, and 2 s later the same level runs again with
            // RetryCount 1.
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
                // Level 1 gives its hint line for free and shows no Hint button. After 0.2 s the
                // pencil's iTween is running, and a press removes it.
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
                // The 150 coins pay 100 for the hint, leaving 50. After the player dies off view
                // at x -20 and the level restarts 2 s later, the hint is still there, no coins are
                // taken again and the retry argument carries UsingHint.
                play.Do("click Hint");
                Assert.Single(Object.FindObjectsOfType<HintLine>());
                Assert.Equal(50, Database.CoinRecord.CoinCount.Value);
                play.Do("place Character(Clone)#1 -20 0", "wait 2");
                Assert.Single(Object.FindObjectsOfType<HintLine>());
                Assert.Equal(50, Database.CoinRecord.CoinCount.Value);
                Assert.True(((GameRetryArgument)Flow.NavigationService.LatestArgument).UsingHint);
            }
        }
        [Fact]
        public void Characters_FaceAndDressByKind_WhitePlayersKeepTheirSprite_AndPlayersAndMobsTurnFromEachOther()
        {
            using var play = Play.Level(2);
            var player = Play.Get<CharacterController>("Character(Clone)#1");
            var mob = Play.Get<CharacterController>("Character(Clone)#3");
            // Player #1 starts flipped with frame 01, and mob #3 wears the Mob sprite. After they
            // touch and 0.6 s pass, they face away from each other and the player's left front
            // check is on.
            Assert.True(player.GetComponent<SpriteRenderer>().flipX);
            Assert.Equal("01", player.GetComponent<SpriteRenderer>().sprite.name);
            Assert.Equal("Mob", mob.GetComponent<SpriteRenderer>().sprite.name);

            play.Do("contact Character(Clone)#1 Character(Clone)#3", "wait 0.6");
            Assert.Equal(Direction.Left, player.Direction);
            Assert.False(player.GetComponent<SpriteRenderer>().flipX);
            Assert.True(((FrontCheck)Play.Field(player, "_leftFrontCheck")).gameObject.activeSelf);
            Assert.Equal(Direction.Right, mob.Direction);

            // A white player has no numbered frames, so it keeps its one sprite at a win.
            using var white = new Play("{\"LAST_SELECTED_LEVEL\": 1}");
            // Copies every resource file into this run's data folder and points Resources.Root
            // there, so the level data can be edited without touching the shared files. Replace
            // maps each path under the old root onto the new one.
            var root = Resources.Root;
            Resources.Root = Path.Combine(white.Data, "Resources");
            foreach (var file in Directory.GetFiles(root, "*", SearchOption.AllDirectories))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(file.Replace(root, Resources.Root)));
                File.Copy(file, file.Replace(root, Resources.Root));
            }
            var levels = Path.Combine(Resources.Root, "Json", "LevelsData.json");
            // Every bodyColor 1 in the copied level data becomes 0; the win below then checks that
            // the player keeps the sprite named White.
            File.WriteAllText(levels, File.ReadAllText(levels).Replace("\"bodyColor\":1", "\"bodyColor\":0"));
            white.Do("wait 0.1", "click Start", "wait 1.5");
            white.Stroke(-1f, 0f, 1f, 0f);
            white.Do("contact Character(Clone)#1 Character(Clone)#2", "wait 0.1");
            Assert.Equal("White", Play.Get<SpriteRenderer>("Character(Clone)#1").sprite.name);
        }

        [Fact]
        public void Obstacles_WiresBlink_UntilTheWireDestroyerIsTouched()
        {
            using var play = Play.Level(7);
            play.Do("click Close");
            var wire = GameObject.Find("Wire(Clone)").transform;
            // Select is lazy: the five 0.1 s waits, and the check that exactly one of the wire's
            // two children is active, run only when Distinct().Count() walks the sequence. Seeing
            // both states means the wire blinked.
            var shown = Enumerable.Range(0, 5).Select(_ =>
            {
                play.Do("wait 0.1");
                Assert.NotEqual(wire.GetChild(0).gameObject.activeSelf, wire.GetChild(1).gameObject.activeSelf);
                return wire.GetChild(0).gameObject.activeSelf;
            });
            Assert.Equal(2, shown.Distinct().Count());

            // Touching the destroyer removes both the wire and the destroyer within 0.6 s.
            play.Do("contact WireDestroyer(Clone) Character(Clone)#1", "wait 0.6");
            Assert.False(Play.Exists("Wire(Clone)"));
            Assert.False(Play.Exists("WireDestroyer(Clone)"));
        }

        [Fact]
        public void Interstitials_FromLevelTen_ShowOnEveryFifthGameStart()
        {
            using var play = Play.Level(10);
            // Level 10's first start plus four restarts after dying off view make five game
            // starts. The log must hold exactly one interstitial, shown by either network.
            for (var start = 2; start <= 5; start++) play.Do("place Character(Clone)#1 -20 0", "wait 2");

            var log = File.ReadAllText(Path.Combine(play.Data, "Player.log"));
            Assert.Equal(1, Count(log, "Applovin: DISPLAYEDINTER") + Count(log, "HandleAdOpened"));
            Assert.Equal(SoundManager.PlayingState.Playing, SoundManager.Instance.MusicState);
        }

        /// <summary>
        /// Counts non-overlapping occurrences by how much removing them all shortens the text:
        /// Count("abab", "ab") is (4 - 0) / 2 = 2.
        /// </summary>
        private static int Count(string text, string part) => (text.Length - text.Replace(part, "").Length) / part.Length;

        [Fact]
        public void AdDistribution_TakesSharesFromRemoteConfig_FallsBackWhenAppLovinFails_AndRewardsOnlyApprovedViews()
        {
            using var play = new Play();
            play.Do("wait 0.1", "click Shop", "wait 1.5");
            // With AdMob given 0 percent, the distributor's two networks read shares of 1 and 0.
            Play.Ads.Distributor.DistributionConfig = JsonUtility.FromJson<DistributionConfig>("{\"OS\":\"Android\",\"Networks\":[{\"Network\":\"AdMob\",\"Percentage\":0}]}");
            Assert.Equal(new[] { 1, 0 }, Play.Ads.Distributor.AdNetworks.Select(n => n.Percentage));

            play.Do("click FreeCoin");
            // AppLovin reports the rewarded view closed early, yet 100 coins still arrive on top
            // of 50, as the fallback named by the test requires.
            GameObject.Find("AppLovinAd").SendMessage("onAppLovinEventReceived", "USERCLOSEDEARLY");
            play.Do("wait 0.1");
            Assert.Equal(150, Database.CoinRecord.CoinCount.Value);

            // After an approved view, one closed without approval is no reward.
            play.Do("click FreeCoin", "wait 0.1");
            Assert.Equal(250, Database.CoinRecord.CoinCount.Value);
            var appLovin = Play.Ads.Distributor.AdNetworks.OfType<Game.Scripts.Ads.Networks.AppLovin>().Single();
            System.Exception closed = null;
            // Subscribes straight to AppLovin's reward observable. HIDDENREWARDED without an
            // approval must end it with an error of exactly type Exception, since IsType does not
            // accept subclasses.
            appLovin.ShowRewardMovieAsObservable().Subscribe(_ => { }, e => closed = e);
            GameObject.Find("AppLovinAd").SendMessage("onAppLovinEventReceived", "HIDDENREWARDED");
            Assert.IsType<System.Exception>(closed);
        }

        [Fact]
        public void Store_ShowsPrices_AndAPaidPurchaseAddsItsCoinsWithAConfirmDialog()
        {
            using var play = new Play();
            // With AnswerPaid set, buying Coin5500 at $4.99 adds 5500 to the 50 coins, giving
            // 5550, and a dialog confirms it. Ok and Close then clear both the dialog and the
            // store.
            BillingStandIn.AnswerPaid = true;
            play.Do("wait 0.1", "click Shop", "wait 1.5");
            Assert.Equal("$4.99", Play.Get<Text>("Coin5500/Text").text);

            play.Do("click Coin5500");
            Assert.Equal(5550, Database.CoinRecord.CoinCount.Value);
            Assert.Equal("Bought 5,500 coins.", Play.Get<Text>("Body").text);
            play.Do("click Ok", "wait 0.1", "click Close");
            Assert.False(Play.Exists("DialogWindow(Clone)") || Play.Exists("Store"));
        }

        [Fact]
        public void Saving_CreditsPendingCoins_TakesOverOldStars_AndKeepsWhatChanged()
        {
            // The prefs hold 7 pending stage coins, an empty list of got coins, 2 hint items and
            // level 1's 3 stars under the older LevelSolved_1 key.
            const string prefs = ", \"PreStageCoinRecord\": 7, \"StageCoinRecord\": \"{\\\"_list\\\":[]}\", \"HintRecord\": \"{\\\"_hint\\\":2}\", \"LevelSolved_1\": 3";
            using var play = Play.Level(2, prefs);
            // At start the 7 pending coins are credited, 50 + 7 = 57, and their key is removed;
            // the LevelSolved_1 stars become level 1's 3 stars.
            Assert.Equal(57, Database.CoinRecord.CoinCount.Value);
            Assert.False(PlayerPrefs.HasKey("PreStageCoinRecord"));
            Assert.Equal(3, LevelManager.GetLevelStars(1));

            // This hint uses an item rather than coins: the hint count drops from 2 to 1 while the
            // coins stay at 57.
            play.Do("click Hint", "trigger Coin(Clone) Character(Clone)#1");
            play.Stroke(-1f, 0f, 1f, 0f);
            play.Do("contact Character(Clone)#1 Character(Clone)#2", "wait 0.1", "quit");

            // Quitting before GameEnd saves the new coin 2-1 and level 2's 3 stars, and drops
            // LevelSolved_1. The taken coin's 5 are kept as a pending PreStageCoinRecord.
            var saved = File.ReadAllText(Path.Combine(play.Data, "PlayerPrefs.json"));
            Assert.Contains("\"SGLIB_COINS\": 57", saved);
            Assert.Contains("{\\\"_hint\\\":1}", saved);
            Assert.Contains("{\\\"_list\\\":[\\\"2-1\\\"]}", saved);
            Assert.Contains("\\\"1\\\":3,\\\"2\\\":3", saved);
            Assert.DoesNotContain("LevelSolved_1", saved);
            Assert.Contains("\"PreStageCoinRecord\": 5", saved);
        }

        [Fact]
        public void Screenshots_AreSavedOnAWin_AndShownForClearedLevelsOnly()
        {
            using var play = Play.Level(1);
            play.Stroke(-1f, 0f, 1f, 0f);
            play.Do("contact Character(Clone)#1 Character(Clone)#2", "wait 2.5", "click Home", "wait 1.5", "click Level", "wait 1.5",
                "click LevelPack(Clone)#1", "wait 1.5");

            var png = File.ReadAllBytes(Path.Combine(play.Data, "1.png"));
            // Bytes 16 to 23 of a PNG hold its width and height as big-endian 32-bit integers, so
            // this pins the saved screenshot's size. Only the cleared level then shows a
            // screenshot.
            Assert.Equal(new byte[] { 0, 0, 2, 126, 0, 0, 3, 118 }, png.Skip(16).Take(8));
            Assert.Equal(638, Play.Get<Image>("Screenshot#1").sprite.texture.width);
            Assert.Null(Play.Get<Image>("Screenshot#2").sprite);
        }

        [Fact]
        public void TutorialImages_ShowTheLevelsPairOnTheFirstTry_UntilDontShowAgain()
        {
            using var play = Play.Level(3);
            // Level 3's first try shows its Good_1 and Bad_2 tutorial images. Turning
            // DontShowAgain on and closing hides the window and sets IsNoMoreDisplay.
            Assert.Equal("TutorialGood_1", Play.Get<RawImage>("Good").texture.name);
            Assert.Equal("TutorialBad_2", Play.Get<RawImage>("Bad").texture.name);

            play.Do("toggle DontShowAgain on", "click Close", "wait 0.1");
            Assert.False(Play.Exists("UsefulWindow(Clone)"));
            Assert.True(TutorialScreen.IsNoMoreDisplay);
        }

        [Fact]
        public void Transitions_FadeInBeforeTheLoad_AndOutAfterIt()
        {
            using var play = new Play();
            // 0.3 s after Start the fade is part way in while Home is still active. By 0.7 s Game
            // has loaded under a mostly opaque fade, and 0.6 s later the fade image is disabled.
            play.Do("wait 0.1", "click Start", "wait 0.3");
            var fade = Play.Get<Image>("FadeCanvas(Clone)");
            Assert.InRange(fade.color.a, 0.3f, 0.95f);
            Assert.Equal("Home", SceneManager.GetActiveScene().name);

            play.Do("wait 0.4");
            Assert.Equal("Game", SceneManager.GetActiveScene().name);
            Assert.InRange(fade.color.a, 0.5f, 1f);
            play.Do("wait 0.6");
            Assert.False(fade.enabled);
        }

        [Fact]
        public void TimeForward_IsEnabledByTheFirstStroke_AndDoublesSpeedWhileHeld()
        {
            using var play = Play.Level(1);
            // Before any stroke TimeForward refuses the hold, and Host.Execute reads the refusal.
            // After a stroke, holding the button sets timeScale to 2 and freeing it puts back 1.
            Assert.Contains("not interactable", play.Host.Execute("hold TimeForward"));

            play.Stroke(-1f, 0f, 1f, 0f);
            play.Do("hold TimeForward");
            Assert.Equal(2f, Time.timeScale);
            play.Do("free TimeForward");
            Assert.Equal(1f, Time.timeScale);
        }

        [Fact]
        public void ScreensAndDialogs_CloseWithTheirCallbacks()
        {
            using var play = new Play();
            var closed = 0;
            // Each close callback runs exactly once: Ok runs the dialog's and FreePrize runs the
            // free prize screen's, and each window is gone afterwards.
            Dialog.Show(new Dialog.NoticeMessage("Notice", "Hello"), () => closed++);
            play.Do("wait 0.1");
            Assert.Equal("Hello", Play.Get<Text>("Body").text);
            play.Do("click Ok", "wait 0.1");
            Assert.Equal(1, closed);
            Assert.False(Play.Exists("DialogWindow(Clone)"));

            var prizes = 0;
            Screens.ShowFreePrizeExtortionAsObservable(() => prizes++).Subscribe();
            play.Do("click FreePrize", "wait 0.1");
            Assert.Equal(1, prizes);
            Assert.False(Play.Exists("UsefulWindow(Clone)"));
        }

        [Fact]
        public void LevelEditor_PlaysTheLaidOutLevel_DrawsHintsOnRequest_TakesAStroke_AndAWinEndsNothing()
        {
            // Editing level 11 runs the game in edit mode with its two characters. Hint draws the
            // hint as a DrawLine starting at (-2, -4) and places the Block at (0, -6).
            using var play = new Play(editLevel: 11);
            play.Do("wait 0.1");
            Assert.True(Play.Game.IsEditMode);
            Assert.Equal(2, Object.FindObjectsOfType<CharacterController>().Length);

            play.Do("click Hint", "wait 0.1");
            Assert.Equal(new Vector2(-2f, -4f), Object.FindObjectOfType<DrawLine>().DrawPositions[0]);
            Assert.Equal(new Vector3(0f, -6f), Play.Get<Transform>("Block(Clone)").position);

            play.Stroke(-1f, 0f, 1f, 0f);
            Assert.True(Play.Game.IsDrew.Value);
            Assert.All(Object.FindObjectsOfType<CharacterController>(), c => Assert.False(c.Rigidbody2D.isKinematic));

            // A win in the editor stays in the Game scene at GameClear rather than moving on to
            // GameEnd.
            play.Do("contact Character(Clone)#1 Character(Clone)#2", "wait 3");
            Assert.Equal("Game", SceneManager.GetActiveScene().name);
            Assert.Equal(GameState.GameClear, Play.Game.GameStateProperty.Value);
        }

        [Fact]
        public void Utilities_CallbackSignatures_AFactoryCachePerType_AndAResultStatusWithItsOwner()
        {
            using var play = new Play();
            (GameObject, bool) heard = default;
            AlriLin.Utilities.Delegate.BoolGameObjectDelegate callback = (go, value) => heard = (go, value);
            var source = new GameObject("source");
            callback(source, true);
            Assert.Equal((source, true), heard);

            // Each type argument has its own Cache, so the values set for int and string stay
            // apart. The one for byte, never set, throws NullReferenceException when called.
            GenericCache<int>.Cache = () => 1;
            GenericCache<string>.Cache = () => "one";
            Assert.Equal(1, GenericCache<int>.Cache());
            Assert.Equal("one", GenericCache<string>.Cache());
            Assert.Throws<System.NullReferenceException>(() => GenericCache<byte>.Cache());

            // ToInt gives a result with its status, the parsed string as Owner and the number;
            // "5,500" with a comma fails.
            var parsed = "5500".ToInt();
            Assert.Equal((ResultStatus.Status.Success, "5500", 5500), (parsed.GetStatus(), parsed.Owner, parsed.Result));
            Assert.Equal(ResultStatus.Status.Failure, "5,500".ToInt().GetStatus());
        }
    }
}
