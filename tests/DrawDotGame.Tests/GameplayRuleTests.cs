/*
 * Checks gameplay rules one level at a time. Each test opens a level with Play.Level inside a
 * using block and feeds input through Stroke or through Do command strings such as click, press,
 * drag, lift, contact, trigger, leave, place and wait. It then asserts on scene objects, the
 * game's reactive state and private fields read through Play.Field.
 */
using System.Linq;
using _DrawDotGame.Scripts.Arguments;
using _DrawDotGame.Scripts.Gameplay;
using _DrawDotGame.Scripts.Gameplay.Character;
using _DrawDotGame.Scripts.Gameplay.Line;
using _DrawDotGame.Scripts.Gameplay.Obstacle;
using _DrawDotGame.Scripts.LevelEditor;
using _DrawDotGame.Scripts.Saving;
using AlriLin.Semantic;
using UnityEngine;
using Xunit;
using CharacterController = _DrawDotGame.Scripts.Gameplay.Character.CharacterController;

namespace DrawDotGame.Tests
{
    /// <summary>The rules that drawing, winning, losing, hints, characters and obstacles rest on.</summary>
    public class GameplayRuleTests
    {
        /// <summary>
        /// Read again on every use, so each assertion sees the stars left after the latest stroke;
        /// the value comes from the game's private _gameResultArgument.
        /// </summary>
        private static int ResultStars => ((GameResultArgument)Play.Field(Play.Game, "_gameResultArgument")).ResultStars;

        [Fact]
        public void Ink_LowersStarsBelowSevenAndFourTenthsOfMaxLengthLeft_AndNeverRaisesThem()
        {
            using var play = Play.Level(12);
            // The three strokes are 2.5, 1 and 3 units long, so the ink used grows to 2.5, then
            // 3.5, then 6.5, and the stars read after each are 3, 2 and 1.
            play.Stroke(-1.25f, 0f, 1.25f, 0f);
            Assert.Equal(3, ResultStars);
            play.Stroke(-0.5f, 3f, 0.5f, 3f);
            Assert.Equal(2, ResultStars);
            play.Stroke(-1.5f, 6f, 1.5f, 6f);
            Assert.Equal(1, ResultStars);
        }

        [Fact]
        public void ATap_MakesADotChargedOneLineWidth()
        {
            using var play = Play.Level(12);
            // A stroke given one point is a tap: it leaves a Dot but no DrawLine, and it still
            // charges 0.1 of ink, checked to three decimals.
            play.Stroke(0f, 0f);
            Assert.True(Play.Exists("Dot(Clone)"));
            Assert.Empty(Object.FindObjectsOfType<DrawLine>());
            Assert.Equal(0.1f, Play.Game.DrawLineProperty.Value, 3);
        }

        [Fact]
        public void AnObstacleInTheWay_ShowsAGhostLine_AndTheBlockedPartIsNotDrawn()
        {
            using var play = Play.Level(9);
            // The ghost line is asserted while the pointer is still down across the obstacle;
            // after the lift and a 0.1 s wait it is gone and a Dot is left.
            play.Do("click Close", "press 241.6 466.9", "drag 241.6 466.9", "drag 508.4 466.9");
            Assert.True(Play.Exists("GhostLine(Clone)"));
            play.Do("lift 508.4 466.9", "wait 0.1");
            Assert.False(Play.Exists("GhostLine(Clone)"));
            Assert.True(Play.Exists("Dot(Clone)"));
        }

        /// <summary>
        /// One row per death: on level 4 the player touches a Spike, on level 9 a Laser triggers on
        /// it, and on level 12 it is placed at y -10.5, below the view. Each must end the game and
        /// hide the player's sprite.
        /// </summary>
        [Theory]
        [InlineData(4, "contact Character(Clone)#1 Spike(Clone)")]
        [InlineData(9, "trigger Laser(Clone) Character(Clone)#1")]
        [InlineData(12, "place Character(Clone)#1 0 -10.5")]
        public void APlayerDies_OnADeadLayerObstacle_ADeadLayerTrigger_OrLeavingTheView(int level, string death)
        {
            using var play = Play.Level(level);
            play.Do(death, "wait 0.1");
            Assert.Equal(GameState.GameOver, Play.Game.GameStateProperty.Value);
            Assert.False(Play.Get<SpriteRenderer>("Character(Clone)#1").enabled);
        }

        [Fact]
        public void Enemies_KillMobs_WithoutEndingTheGame_AndTheTopOfTheViewIsOpen()
        {
            using var play = Play.Level(3);
            // Character #4 touching #3 loses its sprite while the game keeps playing, and #1,
            // placed at y 12 above the view, survives the 0.1 s wait.
            play.Do("click Close", "contact Character(Clone)#4 Character(Clone)#3", "place Character(Clone)#1 -3 12", "wait 0.1");
            Assert.False(Play.Get<SpriteRenderer>("Character(Clone)#4").enabled);
            Assert.True(Play.Get<SpriteRenderer>("Character(Clone)#1").enabled);
            Assert.Equal(GameState.Playing, Play.Game.GameStateProperty.Value);
        }

        [Fact]
        public void HintButton_RefusesWithoutAHintItemOr100Coins()
        {
            // Level 2 starts with the 50 coins asserted below and no hint item, so the click must
            // spawn no HintLine, spend nothing and leave UsingHint false.
            using var play = Play.Level(2);
            play.Do("click Hint");
            Assert.Empty(Object.FindObjectsOfType<HintLine>());
            Assert.Equal(50, Database<UserDatabase>.Instance.CoinRecord.CoinCount.Value);
            Assert.False(((GameRetryArgument)Play.Field(Play.Game, "_gameRetryArgument")).UsingHint);
        }

        [Fact]
        public void ALineTouchingAHintLine_IsReplacedByTheHintLine_OnlyInTheFrameItIsReleased()
        {
            using var play = Play.Level(1);
            play.Stroke(0f, -2f, 0f, -4f);
            // With no wait between the stroke and the trigger, the hint line replaces the drawn
            // one: the only DrawLine left runs along the hint's points, from (-2, -3) to (2, -3).
            play.Do("trigger HintCollider Collider", "wait 0.1");
            Assert.Empty(Object.FindObjectsOfType<HintLine>());
            Assert.Equal(new[] { new Vector2(-2f, -3f), new Vector2(2f, -3f) }, Object.FindObjectsOfType<DrawLine>().Single().DrawPositions);

            using var later = Play.Level(1);
            later.Stroke(0f, -2f, 0f, -4f);
            later.Do("wait 0.1");
            // After a 0.1 s wait the hint's collider is off and the same trigger is refused;
            // Host.Execute returns the refusal text so it can be checked.
            Assert.Contains("no enabled collider", later.Host.Execute("trigger HintCollider Collider"));
        }

        [Fact]
        public void Characters_TurnAtWalls_AndAnImmobileOneFacesTheMovableOneAndAsksForHelp()
        {
            using (var play = Play.Level(2))
            {
                // LeftFrontCheck #2 meeting a Block turns character #3 to face right.
                play.Do("trigger LeftFrontCheck#2 Block(Clone)");
                Assert.Equal(Direction.Right, Play.Get<CharacterController>("Character(Clone)#3").Direction);
            }

            using (var play = Play.Level(15))
            {
                // Level 15 shows Help at once, and 0.6 s later character #1 is facing right.
                Assert.True(Play.Exists("Help(Clone)"));
                play.Do("wait 0.6");
                Assert.Equal(Direction.Right, Play.Get<CharacterController>("Character(Clone)#1").Direction);
            }
        }

        [Fact]
        public void Walkers_SweatOnTheGround_AndTheGroundAndConveyorFlagsFollowContactsAndTheirEnds()
        {
            using (var play = Play.Level(12))
            {
                play.Stroke(-1f, 0f, 1f, 0f);
                // The stroke and the Block contact set IsGround, and 1.6 s later a Sweat particle
                // system sits under a character.
                play.Do("trigger BottomCheck#1 Block(Clone)", "wait 1.6");
                Assert.True(Play.Get<BottomCheck>("BottomCheck#1").IsGround.Value);
                Assert.Contains(Object.FindObjectsOfType<ParticleSystem>(), p => p.name == "Sweat(Clone)" && p.transform.parent.name == "Character(Clone)");

                play.Do("leave BottomCheck#1 Block(Clone)", "wait 3");
                Assert.False(Play.Get<BottomCheck>("BottomCheck#1").IsGround.Value);
                // After 3 s off the Block, IsGround is false and Assert.Single requires exactly
                // one Sweat.
                Assert.Single(Object.FindObjectsOfType<ParticleSystem>(), p => p.name == "Sweat(Clone)");
            }

            using (var play = Play.Level(5))
            {
                // A conveyor contact sets both IsConveyor and IsGround, and leaving the conveyor
                // clears both.
                play.Do("click Close", "trigger Conveyor(Clone) BottomCheck#1");
                Assert.True(Play.Get<BottomCheck>("BottomCheck#1").IsConveyor.Value);
                Assert.True(Play.Get<BottomCheck>("BottomCheck#1").IsGround.Value);

                play.Do("leave Conveyor(Clone) BottomCheck#1");
                Assert.False(Play.Get<BottomCheck>("BottomCheck#1").IsConveyor.Value);
                Assert.False(Play.Get<BottomCheck>("BottomCheck#1").IsGround.Value);
            }
        }

        [Fact]
        public void Coins_AreTakenByPlayersOnly_AndCoinsAlreadyGotVanishAtStart()
        {
            using (var play = Play.Level(2))
            {
                // Character #3 touching the coin leaves it in place; only player #1 takes it,
                // which adds 5 to the coins pending for the stage.
                play.Do("trigger Coin(Clone) Character(Clone)#3");
                Assert.True(Play.Exists("Coin(Clone)"));
                play.Do("trigger Coin(Clone) Character(Clone)#1");
                Assert.False(Play.Exists("Coin(Clone)"));
                Assert.Equal(5, Database<UserDatabase>.Instance.StageCoinRecord.PreGetCoinCountProperty.Value);
            }

            // The extra prefs entry records coin 2-1 as already got, so that coin is gone when the
            // level starts.
            using (Play.Level(2, ", \"StageCoinRecord\": \"{\\\"_list\\\":[\\\"2-1\\\"]}\""))
            {
                Assert.False(Play.Exists("Coin(Clone)"));
            }
        }

        [Fact]
        public void Conveyor_ClampsItsSize_PointsItsArrow_AndPushesBodiesTowardASpeedOfOneFiftiethEitherWay()
        {
            using var play = Play.Level(5);
            play.Do("click Close");
            Assert.Equal(new Vector2(0.8f, 0.8f), Play.Get<BoxCollider2D>("Conveyor(Clone)").size);
            Assert.True(Play.Get<SpriteRenderer>("Arrow").flipX);

            play.Stroke(-1f, 0f, 1f, 0f);
            play.Do("contact Conveyor(Clone) Character(Clone)#2");
            // 500 / 50 = 10 units a second, as a force for one 0.02 s step, then one step of air drag.
            Assert.Equal(0.19f, Play.Get<Rigidbody2D>("Character(Clone)#2").velocity.x, 2);

            // Toward the left, a body already at the target speed is kept there.
            Play.Get<ConveyorController>("Conveyor(Clone)").RotateDirection = RotateDirection.Left;
            Play.Get<Rigidbody2D>("Character(Clone)#2").velocity = new Vector2(-10f, 0f);
            play.Do("contact Conveyor(Clone) Character(Clone)#2");
            Assert.Equal(-10f, Play.Get<Rigidbody2D>("Character(Clone)#2").velocity.x, 0.1f);
        }

        /// <summary>
        /// Each row gives a level, the seconds to wait after two strokes, and where the lift must
        /// then be, within 0.15. Before any stroke the lift is still at (-2, 0) after 0.5 s.
        /// </summary>
        [Theory]
        [InlineData(13, 3.0f, 2f, 0f)]
        [InlineData(6, 3.0f, 0f, 0f)]
        [InlineData(17, 4.7f, -1f, 1.5f)]
        public void Lifts_WaitForTheFirstStroke_KeepTheirSpeedOverLaterOnes_ThenStop_TurnBack_OrLoopAtTheirPathsEnd(int level, float seconds, float x, float y)
        {
            using var play = Play.Level(level);
            play.Do("wait 0.5");
            Assert.Equal(new Vector3(-2f, 0f), Play.Get<Transform>("Lift(Clone)").position);

            play.Stroke(-1f, 4f, 1f, 4f);
            play.Stroke(-1f, 5f, 1f, 5f);
            play.Do($"wait {seconds}");
            var position = Play.Get<Transform>("Lift(Clone)").position;
            Assert.Equal(x, position.x, 0.15f);
            Assert.Equal(y, position.y, 0.15f);
        }

        [Theory]
        [InlineData(1)]
        [InlineData(3)]
        public void PingPongBodies_GoBackAndForthAlongTheirPoints_AtAnySpeed(int speedPerSecond)
        {
            using var play = Play.Level(8);
            // Sets the speed through the component's JSON, then samples x every 0.1 s, over 10 s
            // in all.
            Play.Get<PingPong>("PingPong(Clone)").ApplyJson($"{{\"SpeedPerSecond\":{speedPerSecond}}}");
            var xs = Enumerable.Range(0, 100).Select(_ =>
            {
                play.Do("wait 0.1");
                return Play.Get<Transform>("PingPong(Clone)").position.x;
            }).ToList();
            Assert.Equal(-2f, xs.Min(), 0.06f);
            Assert.Equal(2f, xs.Max(), 0.06f);
            // The first sample at the maximum comes before the last one at the minimum, so the
            // body reached +2 and then came back to -2.
            Assert.True(xs.IndexOf(xs.Max()) < xs.LastIndexOf(xs.Min()));
        }
    }
}
