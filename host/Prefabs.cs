/*
 * Registers every prefab the game loads by path with Runtime.AddPrefab, each one built in code
 * from Build's helpers: Object and Ui make the GameObjects, Body and Box add a rigidbody and a
 * collider, and Set fills a script's named field and returns the script so calls chain. BuildAll
 * keeps the results that the Game and level-select scenes need in static fields, which stay null
 * until it has run. Order inside BuildAll matters wherever one prefab holds another: Sweat and
 * Help are built before Character, because its controller keeps them. BuildObstacle shapes each
 * obstacle by its name, first with rules shared across names and then with per-name parts.
 */
using _DrawDotGame.Scripts.Gameplay;
using _DrawDotGame.Scripts.Gameplay.Character;
using Color = UnityEngine.Color;
using _DrawDotGame.Scripts.Gameplay.LevelDetail;
using _DrawDotGame.Scripts.Gameplay.LevelPack;
using _DrawDotGame.Scripts.Gameplay.Line;
using _DrawDotGame.Scripts.Gameplay.Obstacle;
using _DrawDotGame.Scripts.Ui;
using _DrawDotGame.Scripts.Ui.Screen;
using _DrawDotGame.Scripts.Ui.Window;
using AlriLin.Procedure.Scene;
using AlriLin.URP.DIalog;
using AlriLin.URP.Window;
using Game.Scripts.Ads;
using Game.Scripts.Ads.Networks.Vendors;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using static DrawDot.Host.Build;
using CharacterController = _DrawDotGame.Scripts.Gameplay.Character.CharacterController;

namespace DrawDot.Host
{
    /// <summary>
    /// The prefabs that serialized fields, Resources paths and manager lookups name, with the components and field
    /// values their scripts look up. There is no art: sprites come from the atlases or stay empty.
    /// </summary>
    internal static class Prefabs
    {
        /// <summary>
        /// Layer index given to the Spike and Laser obstacles and to both Wire children, so these
        /// share one layer that no other prefab here is put on.
        /// </summary>
        public const int DeadLayer = 8;

        /// <summary>
        /// Filled only by BuildAll. The Scenes builders hand these to GameManager, LevelPackScene
        /// and LevelDetailScene, so BuildAll has to run before any of those scenes is built.
        /// </summary>
        public static GameObject Character, Dot, Explores, Winning;
        public static DrawLine DrawLine, GhostLine;
        public static HintLine HintLine;
        public static LevelPack LevelPack;
        public static LevelDetailPack LevelDetailPack;
        public static GameObject[] Obstacles;

        public static void BuildAll()
        {
            // Sweat and Help are kept only as locals because only the character uses them here.
            // They are built first so that BuildCharacter can store them as its sweat particle and
            // help animation prefabs.
            var sweat = Runtime.AddPrefab("Prefabs/Sweat", () => Object("Sweat", null, "Untagged", typeof(ParticleSystem)));
            var help = Runtime.AddPrefab("Prefabs/Help", () => Object("Help", null, "Untagged", typeof(SpriteRenderer), typeof(Animator)));
            // Explores and Winning are bare particle systems; the Game scene passes their
            // ParticleSystem components to GameManager.
            Explores = Runtime.AddPrefab("Prefabs/Explores", () => Object("Explores", null, "Untagged", typeof(ParticleSystem)));
            Winning = Runtime.AddPrefab("Prefabs/Winning", () => Object("Winning", null, "Untagged", typeof(ParticleSystem)));
            Character = Runtime.AddPrefab("Prefabs/Character", () => BuildCharacter(sweat, help));
            Dot = Runtime.AddPrefab("Prefabs/Dot", () =>
            {
                // The dot carries the Line tag like the drawn lines. It has a dynamic body and a
                // 0.1 by 0.1 box.
                var dot = Object("Dot", null, "Line", typeof(SpriteRenderer));
                dot.Body(RigidbodyType2D.Dynamic);
                dot.Box(0.1f, 0.1f);
                return dot;
            });
            // Both line prefabs come from BuildLine and differ only in colour: the drawn line is
            // opaque black, and the ghost line is red at alpha 0.5. The fields keep the DrawLine
            // component rather than the GameObject, since that is what GameManager's line prefab
            // fields are given.
            DrawLine = Runtime.AddPrefab("Prefabs/DrawLine", () => BuildLine("DrawLine", Color.black)).GetComponent<DrawLine>();
            GhostLine = Runtime.AddPrefab("Prefabs/GhostLine", () => BuildLine("GhostLine", new Color(1f, 0f, 0f, 0.5f))).GetComponent<DrawLine>();
            HintLine = Runtime.AddPrefab("Prefabs/HintLine", () =>
            {
                // Unlike the drawn lines, the hint line has no tag, body or end colliders. It has
                // only a LineRenderer 0.1 wide and a HintLine set to alpha 0.5.
                var line = Object("HintLine", null, "Untagged", typeof(LineRenderer));
                var renderer = line.GetComponent<LineRenderer>();
                renderer.startWidth = renderer.endWidth = 0.1f;
                line.AddComponent<HintLine>().Set("_lineRenderer", renderer).Set("_alpha", 0.5f);
                return line;
            }).GetComponent<HintLine>();
            LevelPack = Runtime.AddPrefab("Prefabs/LevelPack", BuildLevelPack).GetComponent<LevelPack>();
            LevelDetailPack = Runtime.AddPrefab("Prefabs/LevelDetailPack", BuildLevelDetailPack).GetComponent<LevelDetailPack>();
            // Each name is both the Resources path under Obstacles/ and the prefab's name.
            // Scenes.LayOut finds the prefab for a level's obstacle id by that name, so renaming
            // an entry here makes LayOut throw for any level that still uses the old id.
            Obstacles = new[] { "Block", "Box", "Spike", "Laser", "Coin", "Conveyor", "Lift", "Wire", "WireDestroyer", "PingPong" }
                .Select(name => Runtime.AddPrefab("Obstacles/" + name, () => BuildObstacle(name))).ToArray();

            Runtime.AddPrefab("Game/Pencil", () =>
            {
                // The Pencil script is given the Animator and AudioSource created on its own
                // object.
                var pencil = Ui("Pencil", null, typeof(Animator), typeof(AudioSource));
                pencil.AddComponent<Pencil>().Set("_animatorPencil", pencil.GetComponent<Animator>()).Set("_audioWritePencil", pencil.GetComponent<AudioSource>());
                return pencil;
            });
            Runtime.AddPrefab("FadeCanvas", () =>
            {
                var canvas = Ui("FadeCanvas", null, typeof(Canvas), typeof(Image));
                canvas.GetComponent<Image>().color = Color.black;
                return canvas;
            });
            Runtime.AddPrefab("Managers/AdManager", () =>
            {
                // The ad manager gets an AppLovinAd child, and below it the scene flow gets a
                // TransitionAnimator child; each child is a separate GameObject parented to its
                // manager.
                var manager = Object("AdManager", null, "Untagged", typeof(AdManager));
                Object("AppLovinAd", manager.transform, "Untagged", typeof(AppLovinAd));
                return manager;
            });
            Runtime.AddPrefab("Managers/SceneFlow", () =>
            {
                var manager = Object("SceneFlow", null, "Untagged", typeof(SceneFlow));
                Object("TransitionAnimator", manager.transform, "Untagged", typeof(TransitionAnimator));
                return manager;
            });
            Runtime.AddPrefab("Ui/Window/DialogWindow", () => Ui("DialogWindow", null, typeof(ModalWindow)));
            Runtime.AddPrefab("Ui/Window/UsefulWindow", () => Ui("UsefulWindow", null, typeof(UsefulWindow)));
            // Both dialog screens use the ConfirmScreen script. NoticeScreen differs only in
            // leaving _buttonText null, while ConfirmScreen gets the Text found on or under its OK
            // button.
            Runtime.AddPrefab("Ui/Screen/Dialog/ConfirmScreen", () => BuildDialog("ConfirmScreen", true));
            Runtime.AddPrefab("Ui/Screen/Dialog/NoticeScreen", () => BuildDialog("NoticeScreen", false));
            Runtime.AddPrefab("Ui/Screen/TutorialScreen", () =>
            {
                // Ui<T> returns the component, so each screen builder ends by returning its
                // gameObject for AddPrefab.
                var screen = Ui<TutorialScreen>("TutorialScreen");
                screen.Set("_imgGood", Ui<RawImage>("Good", screen.transform))
                    .Set("_imgBad", Ui<RawImage>("Bad", screen.transform))
                    .Set("_btnClose", Button("Close", screen.transform, "Close"))
                    .Set("_toggleOnOff", Ui<Toggle>("DontShowAgain", screen.transform));
                return screen.gameObject;
            });
            Runtime.AddPrefab("Ui/Screen/FreePrizeScreen", () =>
            {
                var screen = Ui<FreePrizeScreen>("FreePrizeScreen");
                screen.Set("_btnFreePrize", Button("FreePrize", screen.transform, "Free prize"));
                return screen.gameObject;
            });
            Runtime.AddPrefab("Ui/Screen/CollectStarScreen", () =>
            {
                var screen = Ui<CollectStarScreen>("CollectStarScreen");
                screen.Set("_btnSkip", Button("Skip", screen.transform, "Skip"))
                    .Set("_btnCollect", Button("Collect", screen.transform, "Watch a video for 3 stars"));
                return screen.gameObject;
            });
        }

        private static GameObject BuildCharacter(GameObject sweat, GameObject help)
        {
            // Tagged Character, with a dynamic body and a box of Box's default size. The sensors
            // below are children, so they move with it.
            var character = Object("Character", null, "Character", typeof(SpriteRenderer), typeof(Animator));
            var body = character.Body(RigidbodyType2D.Dynamic);
            character.Box();
            var controller = character.AddComponent<CharacterController>();
            // Makes one side sensor as a child offset by x, with a 0.2 by 0.8 box, and points it
            // back at the controller. Left uses -0.6 and right uses 0.6.
            FrontCheck Front(string name, float x)
            {
                var check = Object(name, character.transform).At(x, 0f).AddComponent<FrontCheck>();
                check.gameObject.Box(0.2f, 0.8f, true);
                return check.Set("_characterController", controller);
            }
            // The bottom sensor sits 0.55 below the centre with a flat 0.8 by 0.2 box. Unlike the
            // side sensors, it gets no controller reference.
            var bottom = Object("BottomCheck", character.transform).At(0f, -0.55f).AddComponent<BottomCheck>();
            bottom.gameObject.Box(0.8f, 0.2f, true);
            // Every part is wired in one chain after all of them exist. _helpAnimationPrefab takes
            // the whole Help GameObject, while the sweat field takes only its ParticleSystem.
            controller.Set("_spriteRenderer", character.GetComponent<SpriteRenderer>())
                .Set("_rigid2D", body)
                .Set("_leftFrontCheck", Front("LeftFrontCheck", -0.6f))
                .Set("_rightFrontCheck", Front("RightFrontCheck", 0.6f))
                .Set("_bottomCheck", bottom)
                .Set("_characterAnimator", character.GetComponent<Animator>())
                .Set("_sweatParticlePrefab", sweat.GetComponent<ParticleSystem>())
                .Set("_helpAnimationPrefab", help);
            return character;
        }

        private static GameObject BuildLine(string name, Color color)
        {
            // The line object and both of its end colliders carry the Line tag.
            var line = Object(name, null, "Line", typeof(LineRenderer));
            var renderer = line.GetComponent<LineRenderer>();
            renderer.startWidth = renderer.endWidth = 0.1f;
            // Start and End each get a 0.1 by 0.1 box on a child that is switched off when it is
            // built.
            Collider2D End(string end)
            {
                var box = Object(end, line.transform, "Line").Box(0.1f, 0.1f);
                box.enabled = false;
                return box;
            }
            // The body is kinematic, and _boxColliderContainer is an empty BoxColliders child with
            // no components of its own.
            line.AddComponent<DrawLine>()
                .Set("_lineRenderer", renderer)
                .Set("_color", color)
                .Set("_rigidbody2D", line.Body(RigidbodyType2D.Kinematic))
                .Set("_boxColliderContainer", Object("BoxColliders", line.transform).transform)
                .Set("_startCollider", End("Start"))
                .Set("_endCollider", End("End"));
            return line;
        }

        /// <summary>
        /// Internal rather than private because the GameEnd scene reuses it. Enumerable.Range(1, 3)
        /// yields 1, 2 and 3, so the list holds Star1, Star2 and Star3 in that order, each a Toggle
        /// with an Animator on the same object.
        /// </summary>
        internal static TripleStars BuildStars(Transform parent)
        {
            var stars = Ui<TripleStars>("Stars", parent);
            stars.Set("_starToggles", Enumerable.Range(1, 3)
                .Select(i => Ui("Star" + i, stars.transform, typeof(Toggle), typeof(Animator)).GetComponent<Toggle>()).ToList());
            return stars;
        }

        private static GameObject BuildLevelPack()
        {
            // The whole tile is the button, because Button and LevelPack share the root object.
            // The screenshot, lock and two texts are children, and the texts start empty.
            var tile = Ui("LevelPack", null, typeof(Button), typeof(LevelPack));
            tile.GetComponent<LevelPack>().Set("_btnContents", tile.GetComponent<Button>())
                .Set("_imgMain", Ui<Image>("Screenshot", tile.transform))
                .Set("_imgLock", Ui<Image>("Lock", tile.transform))
                .Set("_txtDetail", Text("Detail", tile.transform, ""))
                .Set("_txtStars", Text("Stars", tile.transform, ""));
            return tile;
        }

        private static GameObject BuildLevelDetailPack()
        {
            var tile = Ui("LevelDetailPack", null, typeof(Button), typeof(LevelDetailPack));
            // The CoinMaker's Image is added to the Coins object itself, not to a child. The
            // tile's stars come from the same BuildStars that GameEnd uses.
            var coins = Ui<CoinMaker>("Coins", tile.transform);
            coins.Set("_imgCoin", coins.gameObject.AddComponent<Image>());
            tile.GetComponent<LevelDetailPack>().Set("_btnContents", tile.GetComponent<Button>())
                .Set("_txtLevel", Text("Level", tile.transform, ""))
                .Set("_imgLevel", Ui<Image>("Screenshot", tile.transform))
                .Set("_imgLock", Ui<Image>("Lock", tile.transform))
                .Set("_tripleStars", BuildStars(tile.transform))
                .Set("_coinMaker", coins);
            return tile;
        }

        private static GameObject BuildDialog(string name, bool withButtonText)
        {
            var screen = Ui<ConfirmScreen>(name);
            // With withButtonText set, GetComponentInChildren returns the first Text on the OK
            // button's own object or below it.
            var ok = Button("Ok", screen.transform, "OK");
            screen.Set("_title", Text("Title", screen.transform, ""))
                .Set("_body", Text("Body", screen.transform, ""))
                .Set("_okButton", ok)
                .Set("_buttonText", withButtonText ? ok.GetComponentInChildren<Text>() : null);
            return screen.gameObject;
        }

        /// <summary>Named as the level data's obstacle ids.</summary>
        private static GameObject BuildObstacle(string name)
        {
            // Tag rule: Laser and Wire are Untagged, and every other name gets the Obstacle tag.
            var obstacle = Object(name, null, name == "Laser" || name == "Wire" ? "Untagged" : "Obstacle");
            // Every obstacle except Wire draws a sprite; Wire draws only through its two children.
            if (name != "Wire") obstacle.AddComponent<SpriteRenderer>();
            // Coin and Wire skip this 1 by 1 box: Coin adds its own 0.5 box below, and Wire puts
            // boxes on its children. The last argument is true only for Laser.
            if (name != "Wire" && name != "Coin") obstacle.Box(1f, 1f, name == "Laser");
            if (name == "Spike" || name == "Laser") obstacle.layer = DeadLayer;
            // Names the switch does not list keep only the shared steps above. For example, Spike
            // ends as an Obstacle-tagged sprite with a 1 by 1 box on DeadLayer, and Block is the
            // same on the default layer.
            switch (name)
            {
                case "Box":
                    // Box is the only obstacle with a dynamic body, so it is the only one that
                    // Unity's physics moves on its own.
                    obstacle.Body(RigidbodyType2D.Dynamic);
                    break;
                case "Coin":
                    // Coin keeps the Obstacle tag, but its only collider is this 0.5 by 0.5 box
                    // made with true, on a kinematic body.
                    obstacle.Body(RigidbodyType2D.Kinematic);
                    obstacle.Box(0.5f, 0.5f, true);
                    obstacle.AddComponent<Coin>();
                    break;
                case "Conveyor":
                    // Reads the renderer and box collider that the shared steps added, so those
                    // steps must stay ahead of the switch. The arrow mask and arrow are plain
                    // children.
                    obstacle.AddComponent<ConveyorController>()
                        .Set("_conveyorRenderer", obstacle.GetComponent<SpriteRenderer>())
                        .Set("_conveyorCollider", obstacle.GetComponent<BoxCollider2D>())
                        .Set("_arrowMask", Object("ArrowMask", obstacle.transform, "Untagged", typeof(SpriteMask)).GetComponent<SpriteMask>())
                        .Set("_arrowRenderer", Object("Arrow", obstacle.transform, "Untagged", typeof(SpriteRenderer)).GetComponent<SpriteRenderer>());
                    break;
                case "Lift":
                    // The LineRenderer and LiftLine go on the lift object itself. The Lift script
                    // gets a kinematic body plus the shared renderer and box.
                    var liftLine = obstacle.AddComponent<LiftLine>().Set("_lineRenderer", obstacle.AddComponent<LineRenderer>());
                    obstacle.AddComponent<Lift>()
                        .Set("_rigidbody2D", obstacle.Body(RigidbodyType2D.Kinematic))
                        .Set("_renderer", obstacle.GetComponent<SpriteRenderer>())
                        .Set("_collider2D", obstacle.GetComponent<BoxCollider2D>())
                        .Set("_liftMoveRigidbody2d", obstacle.AddComponent<LiftMoveRigidbody2D>())
                        .Set("_liftLine", liftLine);
                    break;
                case "Wire":
                    // WireController has no fields set. Its WireOn and WireOff children each carry
                    // a sprite, DeadLayer and a 1 by 1 box made with true.
                    obstacle.AddComponent<WireController>();
                    foreach (var state in new[] { "WireOn", "WireOff" })
                    {
                        var part = Object(state, obstacle.transform, "Untagged", typeof(SpriteRenderer));
                        part.layer = DeadLayer;
                        part.Box(1f, 1f, true);
                    }
                    break;
                case "WireDestroyer":
                    // WireDestroyer keeps the shared Obstacle tag, sprite and 1 by 1 box, and has
                    // no fields set.
                    obstacle.AddComponent<WireDestroyer>();
                    break;
                case "PingPong":
                    // PingPong gets a kinematic body and a PingPongRigidBody2D on the same object.
                    obstacle.AddComponent<PingPong>()
                        .Set("_rigidbody2D", obstacle.Body(RigidbodyType2D.Kinematic))
                        .Set("_pingPongRigidBody2D", obstacle.AddComponent<PingPongRigidBody2D>());
                    break;
            }
            return obstacle;
        }
    }
}
