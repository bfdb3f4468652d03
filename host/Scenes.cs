/*
 * Registers each scene the game loads by name with Runtime.AddScene, giving each a builder that
 * creates its objects and wires scripts with Set filling named fields. The Home and Game builders
 * start with Common, which adds a camera, an EventSystem and a SoundManager with one-sample clips;
 * the other scenes add only their canvas and script. The LevelPack, LevelDetail and Game builders
 * read Prefabs' static fields, so Prefabs.BuildAll must have run by the time they build. When
 * given a level number, Game puts GameManager in editor mode and lays that level's contents out
 * under the Level object.
 */
using System.Linq;
using _DrawDotGame.Scripts.Gameplay;
using _DrawDotGame.Scripts.Gameplay.GameEnd;
using _DrawDotGame.Scripts.Gameplay.LevelDetail;
using _DrawDotGame.Scripts.Gameplay.LevelPack;
using _DrawDotGame.Scripts.Gameplay.Obstacle;
using _DrawDotGame.Scripts.LevelEditor;
using _DrawDotGame.Scripts.Services;
using _DrawDotGame.Scripts.Ui;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static DrawDot.Host.Build;
using CharacterController = _DrawDotGame.Scripts.Gameplay.Character.CharacterController;

namespace DrawDot.Host
{
    /// <summary>
    /// The scenes the code navigates to, as the editor would have saved them.
    /// </summary>
    internal static class Scenes
    {
        /// <param name="editLevel">Builds the Game scene in level-editor mode with that level laid out, when given.</param>
        public static void AddAll(int? editLevel)
        {
            Runtime.AddScene("Home", Home);
            // Header is only an empty Canvas.
            Runtime.AddScene("Header", () => Ui("Header", null, typeof(Canvas)));
            Runtime.AddScene("Store", Store);
            Runtime.AddScene("LevelPack", LevelPack);
            Runtime.AddScene("LevelDetail", LevelDetail);
            // The lambda captures editLevel, so every build of Game uses the value that was given
            // to AddAll.
            Runtime.AddScene("Game", () => Game(editLevel));
            Runtime.AddScene("GameEnd", GameEnd);
        }

        private static void Common(float cameraSize)
        {
            // cameraSize is passed through to Build's Camera: Home uses 5 and Game uses 10.
            Camera(cameraSize);
            Object("EventSystem", null, "Untagged", typeof(EventSystem));
            var sound = Object("SoundManager", null, "Untagged", typeof(AudioSource), typeof(AudioSource));
            var sources = sound.GetComponents<AudioSource>();
            // Both AudioSources sit on one object; the first becomes the music source and the
            // second the sound source.
            var manager = sound.AddComponent<SoundManager>().Set("_musicSource", sources[0]).Set("_soundSource", sources[1]);
            foreach (var clip in new[] { "win", "gameOver", "coin", "button", "ping", "background" })
            {
                // Each name is also the SoundManager field it fills, so a clip name here must
                // match that field exactly. AudioClip.Create makes a clip of one sample on one
                // channel at 44100 Hz, not streamed.
                manager.Set(clip, AudioClip.Create(clip, 1, 1, 44100, false));
            }
        }

        private static void Home()
        {
            Common(5f);
            var home = Ui("Home", null, typeof(Canvas), typeof(HomeScene));
            var removeAd = Button("RemoveAd", home.transform, "Remove Ads");
            // _homeContentsObject is the Home canvas object itself. The RemoveAd script goes on
            // the Remove Ads button's own object and is given that button.
            home.GetComponent<HomeScene>().Set("_homeContentsObject", home)
                .Set("_btnStart", Button("Start", home.transform, "Start"))
                .Set("_btnLevel", Button("Level", home.transform, "Level"))
                .Set("_btnShop", Button("Shop", home.transform, "Shop"))
                .Set("_removeAd", removeAd.gameObject.AddComponent<RemoveAd>().Set("_btnRemoveAd", removeAd));
        }

        private static void Store()
        {
            var store = Ui("Store", null, typeof(Canvas), typeof(StoreUI));
            // The four coin buttons are left with empty labels.
            store.GetComponent<StoreUI>().Set("_btnClose", Button("Close", store.transform, "Close"))
                .Set("_btnFreeCoin", Button("FreeCoin", store.transform, "Free +100"))
                .Set("_coin900Button", Button("Coin900", store.transform, ""))
                .Set("_coin5500Button", Button("Coin5500", store.transform, ""))
                .Set("_coin11000Button", Button("Coin11000", store.transform, ""))
                .Set("_coin24000Button", Button("Coin24000", store.transform, ""));
        }

        private static void LevelPack()
        {
            var scene = Ui("LevelPack", null, typeof(Canvas), typeof(LevelPackScene));
            // _levelPackContent takes the Content GameObject that holds the GridLayoutGroup, while
            // the scroll view is passed as its RectTransform. Tiles come from the LevelPack
            // prefab's component.
            scene.GetComponent<LevelPackScene>().Set("_rtScrollView", Ui<RectTransform>("ScrollView", scene.transform))
                .Set("_levelPackPrefab", Prefabs.LevelPack)
                .Set("_levelPackContent", Ui("Content", scene.transform, typeof(GridLayoutGroup)));
        }

        private static void LevelDetail()
        {
            var scene = Ui("LevelDetail", null, typeof(Canvas), typeof(LevelDetailScene));
            scene.GetComponent<LevelDetailScene>().Set("_rtScrollView", Ui<RectTransform>("ScrollView", scene.transform))
                .Set("_prefabLevelDetailPack", Prefabs.LevelDetailPack)
                .Set("_rtLevelDetailContents", Ui<RectTransform>("Content", scene.transform));
        }

        private static void Game(int? editLevel)
        {
            Common(10f);
            var level = Object("Level").transform;
            var obstacles = Object("Obstacles", null, "Untagged", typeof(ObstacleManager)).GetComponent<ObstacleManager>();
            // ObstacleManager's public obstacles field gets the same array that LayOut searches by
            // name.
            obstacles.obstacles = Prefabs.Obstacles;
            var canvas = Ui("Canvas", null, typeof(Canvas));
            // For example, AddAll(4) gives LevelEditorMode and lays out level 4 below, while
            // AddAll(null) gives GameplayMode and leaves Level empty.
            var manager = Object("GameManager", null, "Untagged", typeof(GameManager)).GetComponent<GameManager>()
                .Set("_mode", editLevel.HasValue ? Mode.LevelEditorMode : Mode.GameplayMode)
                .Set("_canvas", canvas.GetComponent<Canvas>())
                .Set("_levelParent", level)
                .Set("_characterPrefab", Prefabs.Character)
                .Set("_obstacleManager", obstacles)
                .Set("_explores", Prefabs.Explores.GetComponent<ParticleSystem>())
                .Set("_winning", Prefabs.Winning.GetComponent<ParticleSystem>())
                .Set("_dotPrefab", Prefabs.Dot)
                .Set("_drawLinePrefab", Prefabs.DrawLine)
                .Set("_ghostLinePrefab", Prefabs.GhostLine)
                .Set("_hintLinePrefab", Prefabs.HintLine);
            var hint = Button("Hint", canvas.transform, "Hint");
            // Both buttons are given the GameManager built above, so it has to be created before
            // them.
            hint.gameObject.AddComponent<HintButton>().Set("_btnHint", hint).Set("_gameManager", manager);
            var forward = Button("TimeForward", canvas.transform, ">>");
            forward.gameObject.AddComponent<TimeForwardButton>().Set("_btnForward", forward).Set("_gameManger", manager);
            if (editLevel.HasValue) LayOut(LevelManager.LoadLevelDataFromResource(editLevel.Value), level);
        }

        /// <summary>The level's characters, obstacles and hint lines placed in the scene, as a level designer would.</summary>
        private static void LayOut(LevelData data, Transform level)
        {
            foreach (var character in data.listCharacterdData)
            {
                // Characters are placed at their saved positions with no rotation, under Level,
                // and then given their saved settings.
                var controller = UnityEngine.Object.Instantiate(Prefabs.Character, character.position, Quaternion.identity, level).GetComponent<CharacterController>();
                controller.CanMove = character.canMove;
                controller.BodyColor = character.bodyColor;
                controller.Direction = character.direction;
                controller.Type = character.type;
            }
            foreach (var obstacleData in data.listObstacleData)
            {
                // First throws InvalidOperationException when no obstacle prefab is named as
                // obstacleData.id, which stops the rest of the layout.
                var obstacle = UnityEngine.Object.Instantiate(Prefabs.Obstacles.First(o => o.name == obstacleData.id),
                    obstacleData.position, obstacleData.rotation, level);
                obstacle.transform.localScale = obstacleData.scale;
                // Obstacles without an IIndividualData component skip ApplyJson. Conveyors also
                // take their size, speed and direction from the level data.
                obstacle.GetComponent<IIndividualData>()?.ApplyJson(obstacleData.IndividualJson);
                var conveyor = obstacle.GetComponent<ConveyorController>();
                if (conveyor != null)
                {
                    conveyor.Size = obstacleData.contentsSize;
                    conveyor.RotateSpeed = obstacleData.rotatingSpeed;
                    conveyor.RotateDirection = obstacleData.rotateDirection;
                }
            }
            foreach (var hintLine in data.hintData.hintLines)
            {
                // Instantiating the HintLine component clones the whole prefab object and returns
                // the clone's HintLine.
                var line = UnityEngine.Object.Instantiate(Prefabs.HintLine, level);
                line.Index = hintLine.index;
                line.Color = hintLine.color;
                line.LinePositions = hintLine.linePositions;
            }
        }

        private static void GameEnd()
        {
            var scene = Ui("GameEnd", null, typeof(Canvas), typeof(GameEndScene));
            scene.GetComponent<GameEndScene>().Set("_txtLevel", Text("Level", scene.transform, ""))
                .Set("_tripleStars", Prefabs.BuildStars(scene.transform))
                .Set("_btnNext", Button("Next", scene.transform, "Next"))
                .Set("_btnHome", Button("Home", scene.transform, "Home"));
        }
    }
}
