/*
 * Drives one game character. Initialize picks its sprite and active front sensor, then wires
 * reactive streams that push it along, track its death and react to the GameManager's state.
 * Movement runs in FixedUpdate from the BottomCheck ground flag, while FrontCheck sensors and
 * character collisions call FlipWithAnimation to turn it around. Death comes from the Dead layer,
 * from an Enemy contact or from leaving the camera view. It is stored in _isDead, whose subscriber
 * hides and freezes the body and, for a player, calls GameManager.GameOver. _gameManager and
 * _spriteAtlas are set only inside Initialize.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.U2D;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

namespace _DrawDotGame.Scripts.Gameplay.Character
{
    public class CharacterController : MonoBehaviour
    {
        [SerializeField] private SpriteRenderer _spriteRenderer;
        [SerializeField] private Rigidbody2D _rigid2D;
        [SerializeField] private FrontCheck _leftFrontCheck;
        [SerializeField] private FrontCheck _rightFrontCheck;
        [SerializeField] private BottomCheck _bottomCheck;

        [SerializeField] private Animator _characterAnimator;

        [SerializeField] private ParticleSystem _sweatParticlePrefab;

        [SerializeField] private GameObject _helpAnimationPrefab;

        /// <summary>
        /// A false value marks a stationary character: it gets the help animation, turns toward a
        /// movable character and is never pushed.
        /// </summary>
        [SerializeField] private bool _canMove = true;

        [Header("Settings")]
        [SerializeField] private Type _type;
        [SerializeField] private Direction _direction;
        [SerializeField] private Color _bodyColor;

        /// <summary>
        /// Horizontal push per fixed step, and also the speed below which airborne drift is damped
        /// hardest.
        /// </summary>
        private const float AddForce = 2f;

        private SpriteAtlas _spriteAtlas;

        private GameManager _gameManager;

        /// <summary>
        /// Death flag, always set with a forced notify so every death trigger reaches the
        /// subscriber made in Initialize.
        /// </summary>
        private readonly BoolReactiveProperty _isDead = new BoolReactiveProperty(false);

        /// <summary>
        /// Filled in Initialize with every CharacterController in the scene, this one included.
        /// </summary>
        private readonly List<CharacterController> _otherControllers = new List<CharacterController>();

        private GameObject _helpAnimation;

        private ParticleSystem _sweatParticle;

        /// <summary>
        /// Timers of the running flip. They are replaced on each FlipWithAnimation so only the
        /// latest flip's steps run.
        /// </summary>
        private CompositeDisposable _flipTimers = new CompositeDisposable();

        public Rigidbody2D Rigidbody2D => this._rigid2D;

        public Type Type
        {
            get => this._type;
            set => this._type = value;
        }

        public bool CanMove
        {
            get => this._canMove;
            set => this._canMove = value;
        }

        public Color BodyColor
        {
            get => this._bodyColor;
            set => this._bodyColor = value;
        }

        public Direction Direction
        {
            get => this._direction;
            set => this._direction = value;
        }

        public bool IsPlayer => this.Type == Type.Player;

        /// <summary>
        /// Shows only the front check on the facing side and loads the atlas kept in _spriteAtlas,
        /// which the later win and loss sprites come from. A Blue player loads
        /// Atlases/Characters/Blue and sprite 01. A White player uses the Others atlas with sprite
        /// White, and a non-player uses the Others atlas with a sprite named after its type, such
        /// as Mob. If the direction is neither Left nor Right, the front checks and flip are left
        /// as they are.
        /// </summary>
        private void ApplySettings()
        {
            if (this._direction == Direction.Left)
            {
                this._rightFrontCheck.gameObject.SetActive(false);
                this._spriteRenderer.flipX = false;
                this._leftFrontCheck.gameObject.SetActive(true);
            }
            else if (this._direction == Direction.Right)
            {
                this._leftFrontCheck.gameObject.SetActive(false);
                this._spriteRenderer.flipX = true;
                this._rightFrontCheck.gameObject.SetActive(true);
            }

            if (this.IsPlayer)
            {
                if (this._bodyColor != Color.White)
                {
                    this._spriteAtlas = Resources.Load<SpriteAtlas>($"Atlases/Characters/{this._bodyColor:G}");
                    this._spriteRenderer.sprite = this._spriteAtlas.GetSprite("01");
                }
                else
                {
                    this._spriteAtlas = Resources.Load<SpriteAtlas>("Atlases/Characters/Others");
                    this._spriteRenderer.sprite = this._spriteAtlas.GetSprite($"{Color.White:G}");
                }
            }
            else
            {
                this._spriteAtlas = Resources.Load<SpriteAtlas>("Atlases/Characters/Others");
                this._spriteRenderer.sprite = this._spriteAtlas.GetSprite($"{this._type:G}");
            }
        }

        public void Initialize()
        {
            // Null when the scene has no GameManager. The game-state, out-of-view and collision
            // handlers are then skipped, and the push keeps running while _canMove is true.
            this._gameManager = FindObjectOfType<GameManager>();

            this._otherControllers.Clear();
            // Because this list includes the controller itself, the help-turn stream below needs
            // at least two entries to have someone else to face.
            this._otherControllers.AddRange(FindObjectsOfType<CharacterController>());

            this.ApplySettings();

            if (this._canMove == false)
            {
                // Parented to the character so the help animation follows it.
                this._helpAnimation = Instantiate(this._helpAnimationPrefab, this.transform.position, Quaternion.identity, this.transform);
            }

            if (this._gameManager != null)
            {
                // Players only: on GameOver and GameClear the help animation is removed and the
                // face sprite changes, which relies on _spriteAtlas from ApplySettings.
                this._gameManager.GameStateProperty
                    .Subscribe(gameState =>
                    {
                        if (this.IsPlayer == true)
                        {
                            switch (gameState)
                            {
                                case GameState.GameOver:
                                    {
                                        // The help animation exists only for stationary characters
                                        // and may already be gone; Unity's overloaded bool test
                                        // covers both cases.
                                        Destroy(this._helpAnimation == false ? null : this._helpAnimation.gameObject);
                                        if (this._isDead.Value)
                                        {
                                            var explores = Instantiate(this._gameManager.Explores, this.transform.position, Quaternion.identity);
                                            var main = explores.main;
                                            // The burst colour follows the body colour: Blue gives
                                            // cyan, Pink gives magenta, and any other colour gives
                                            // white.
                                            main.startColor = this._bodyColor == Color.Blue ? UnityEngine.Color.cyan : this._bodyColor == Color.Pink ? UnityEngine.Color.magenta : UnityEngine.Color.white;

                                            explores.Play();
                                            // Destroyed after one particle lifetime so the burst
                                            // can finish first.
                                            Destroy(explores.gameObject, main.startLifetimeMultiplier);
                                        }
                                        else if (this._spriteRenderer && this._bodyColor != Color.White)
                                        {
                                            // Sprite 03 is shown for a player still alive when the
                                            // game is lost; 02 on clear. White players keep their
                                            // single sprite.
                                            this._spriteRenderer.sprite = this._spriteAtlas.GetSprite("03");
                                        }
                                        break;
                                    }
                                case GameState.GameClear:
                                    {
                                        Destroy(this._helpAnimation == false ? null : this._helpAnimation.gameObject);
                                        if (this._bodyColor != Color.White)
                                            this._spriteRenderer.sprite = this._spriteAtlas.GetSprite("02");
                                        break;
                                    }
                            }
                        }
                    })
                    .AddTo(this);
            }

            // Subscribing also delivers the current false value, which the handler ignores. On
            // death the body is hidden and made kinematic, and its colliders are disabled. Being
            // kinematic also stops the sweat and push streams, which skip kinematic bodies. Only a
            // player ends the game.
            this._isDead.Subscribe(isDead =>
            {
                if (isDead)
                {
                    this._spriteRenderer.enabled = false;
                    this._rigid2D.isKinematic = true;

                    this.GetComponents<Collider2D>().ToList().ForEach(c => { c.enabled = false; });

                    if (this.IsPlayer)
                    {
                        this._gameManager.GameOver();
                    }
                }
            });

            this._bottomCheck.IsGround.DistinctUntilChanged().Subscribe();

            if (Application.isPlaying)
            {
                // Every 0.5 s a stationary character takes the first movable controller in the
                // list and flips to face it. It never picks itself, because its own _canMove is
                // false. With the mover at local x −3 and this one at 0, the wanted direction is
                // Left.
                Observable.Interval(TimeSpan.FromSeconds(.5f))
                    .Where(_ => !this._canMove && 2 <= this._otherControllers.Count)
                    .Select(_ => this._otherControllers.Find(ctr => ctr.CanMove))
                    .Where(controller => controller != null)
                    .Subscribe(controller =>
                    {
                        var direction = controller.transform.localPosition.x < this.transform.localPosition.x ? Direction.Left : Direction.Right;
                        if (direction != this._direction)
                        {
                            this.FlipWithAnimation();
                        }
                    })
                    .AddTo(this);

                // Every 1.5 s while walking on ground, a new sweat effect is spawned. TakeWhile
                // ends the stream for good on the first passing tick after play stops, or, without
                // a GameManager, after _canMove turns false.
                Observable.Interval(TimeSpan.FromSeconds(1.5f))
                    .Where(_ => this._canMove  && !this._rigid2D.isKinematic && this._bottomCheck.IsGround.Value == true)
                    .TakeWhile(_ => this._gameManager == true ? this._gameManager.IsGamePlaying : this._canMove)
                    .Subscribe(_ =>
                    {
                        this._sweatParticle = Instantiate(this._sweatParticlePrefab, this.transform.position, Quaternion.identity, this.transform);
                        // Left gives local x +1.5 with mirrored scale; Right gives −1.5 with
                        // normal scale.
                        this._sweatParticle.transform.localPosition = new Vector3(this._direction == Direction.Left ? 1.5f : -1.5f, 1f);
                        this._sweatParticle.transform.localScale = new Vector3(this._direction == Direction.Left ? -1 : 1, 1f, 1f);
                    })
                    .AddTo(this);

                // Each frame during play, leaving the view by more than 1.5 % past the left, right
                // or bottom edge kills the character; the top edge is not checked.
                this.UpdateAsObservable()
                    .Where(_ => this._gameManager != null && this._gameManager.IsGamePlaying == true)
                    .Subscribe(_ =>
                    {
                        var viewportPoint = Camera.main.WorldToViewportPoint(this.transform.position);
                        if (viewportPoint.x < -0.015f || 1.015f < viewportPoint.x || viewportPoint.y < -0.015f)
                        {
                            this._isDead.SetValueAndForceNotify(true);
                        }
                    })
                    .AddTo(this);

                // Physics push on each fixed step while the character is movable, non-kinematic
                // and not on a conveyor. TakeWhile ends it for good once play stops.
                this.FixedUpdateAsObservable()
                    .Where(_ => this._canMove && !this._rigid2D.isKinematic && !this._bottomCheck.IsConveyor.Value)
                    .TakeWhile(_ => this._gameManager != null ? this._gameManager.IsGamePlaying : this._canMove)
                    .Subscribe(_ =>
                    {
                        // The base push is (±2, 0), with the sign taken from the facing direction.
                        var direction = Vector2.right * AddForce * (this._direction == Direction.Right ? 1 : -1);
                        if (this._bottomCheck.IsGround.Value)
                        {
                            // On ground, a push with an upward part is added only below 2.5
                            // horizontal speed, capping walking speed, and a stronger one below
                            // 0.25.
                            if (0.25f <= Mathf.Abs(this._rigid2D.velocity.x) && Mathf.Abs(this._rigid2D.velocity.x) < 2.5f)
                            {
                                direction.y = 5f;
                                this._rigid2D.AddForce(direction);
                            }
                            else if (Mathf.Abs(this._rigid2D.velocity.x) < 0.25f)
                            {
                                direction.y = 7f;
                                this._rigid2D.AddForce(direction);
                            }
                        }
                        else
                        {
                            // In the air, horizontal speed decays each step. Below 2 it keeps 95
                            // %, from 2 to 2.5 it keeps 98 %, and above that 99.95 %. For example,
                            // 1.0 becomes 0.95 and 2.2 becomes 2.156.
                            var velocity = this._rigid2D.velocity;
                            if (Mathf.Abs(velocity.x) < AddForce)
                                velocity.x *= 0.95f;
                            else if (Mathf.Abs(velocity.x) < 2.5f)
                                velocity.x *= 0.98f;
                            else
                                velocity.x *= 0.9995f;

                            this._rigid2D.velocity = velocity;
                        }
                    })
                    .AddTo(this);

                // Any trigger on the Dead layer kills, except Obstacle-tagged triggers, which are
                // skipped here. Solid Obstacle colliders on the Dead layer are handled in the
                // collision stream.
                this.OnTriggerEnter2DAsObservable()
                    .Where(other => this._gameManager != null && this._gameManager.IsGamePlaying == true && other.CompareTag("Obstacle") == false)
                    .Subscribe(other =>
                    {
                        if (LayerMask.NameToLayer("Dead") == other.gameObject.layer)
                        {
                            this._isDead.SetValueAndForceNotify(true);
                        }
                    })
                    .AddTo(this);

                // Character contacts follow a table of own type against opponent type. Player
                // meeting Player wins. Player or Mob meeting Enemy dies. Player meeting Mob, Mob
                // meeting Player or Mob, and Enemy meeting Enemy each flip. Other pairs do
                // nothing. Among non-character contacts, only Obstacle-tagged objects on the Dead
                // layer kill.
                this.OnCollisionEnter2DAsObservable()
                    .Where(col => this._gameManager != null && this._gameManager.IsGamePlaying == true)
                    .Subscribe(col =>
                    {
                        switch (col.gameObject.CompareTag("Character"))
                        {
                            case true:
                                {
                                    var opponentType = col.gameObject.GetComponent<CharacterController>().Type;

                                    switch (this.Type)
                                    {
                                        // 우리 캐릭터가 plyaer 타입인 경우
                                        case Type.Player:
                                            {
                                                switch (opponentType)
                                                {
                                                    case Type.Player:
                                                        {
                                                            this._gameManager.Win();

                                                            var from = this.transform.position;
                                                            var to = col.transform.position;
                                                            // The win effect spawns midway between the two
                                                            // players: from (0,0) to (2,4) gives (1,2).
                                                            var point = from + (to - from) / 2;

                                                            var winning = Instantiate(this._gameManager.Winning, point, Quaternion.identity);
                                                            winning.Play();
                                                            Destroy(winning.gameObject, winning.main.startLifetimeMultiplier);
                                                            break;
                                                        }
                                                    case Type.Mob:
                                                        {
                                                            this.FlipWithAnimation();
                                                            break;
                                                        }
                                                    case Type.Enemy:
                                                        {
                                                            this._isDead.SetValueAndForceNotify(true);
                                                            break;
                                                        }
                                                }
                                                break;
                                            }
                                        case Type.Mob:
                                            {
                                                switch (opponentType)
                                                {
                                                    case Type.Player:
                                                    case Type.Mob:
                                                        {
                                                            this.FlipWithAnimation();
                                                            break;
                                                        }
                                                    case Type.Enemy:
                                                        {
                                                            this._isDead.SetValueAndForceNotify(true);
                                                            break;
                                                        }
                                                }
                                                break;
                                            }
                                        case Type.Enemy:
                                            {
                                                switch (opponentType)
                                                {
                                                    case Type.Enemy:
                                                        {
                                                            this.FlipWithAnimation();
                                                            break;
                                                        }
                                                }
                                                break;
                                            }
                                    }
                                    break;
                                }
                            case false when col.gameObject.CompareTag("Obstacle"):
                                {
                                    if (LayerMask.NameToLayer("Dead") == col.gameObject.layer)
                                    {
                                        this._isDead.SetValueAndForceNotify(true);
                                    }
                                    break;
                                }
                        }
                    })
                    .AddTo(this);
            }
        }

        /// <summary>
        /// Toggles Direction and plays the FlipX animation, switching the visuals in timed steps.
        /// The old side's front check turns off at once, the sprite flips at 0.25 s and the new
        /// side's check turns on at 0.5 s. During that half second no FrontCheck on this character
        /// can start another flip.
        /// </summary>
        public void FlipWithAnimation()
        {
            this.Direction = this._direction == Direction.Left ? Direction.Right : Direction.Left;
            // The timers of an earlier flip would undo this one, so they are cancelled.
            this._flipTimers.Dispose();
            // Tied to this component so pending timers are disposed along with it.
            this._flipTimers = new CompositeDisposable().AddTo(this);

            this._characterAnimator.SetTrigger("FlipX");
            if (this.Direction == Direction.Left)
            {
                this._rightFrontCheck.gameObject.SetActive(false);

                Observable.Timer(TimeSpan.FromSeconds(.25f))
                    .DoOnCompleted(() => { this._spriteRenderer.flipX = false; })
                    .Subscribe()
                    .AddTo(this._flipTimers);

                Observable.Timer(TimeSpan.FromSeconds(.5f))
                    .DoOnCompleted(() => { this._leftFrontCheck.gameObject.SetActive(true); })
                    .Subscribe()
                    .AddTo(this._flipTimers);
            }
            else if (this.Direction == Direction.Right)
            {
                this._leftFrontCheck.gameObject.SetActive(false);

                Observable.Timer(TimeSpan.FromSeconds(.25f))
                    .DoOnCompleted(() => { this._spriteRenderer.flipX = true; })
                    .Subscribe()
                    .AddTo(this._flipTimers);

                Observable.Timer(TimeSpan.FromSeconds(.5f))
                    .DoOnCompleted(() => { this._rightFrontCheck.gameObject.SetActive(true); })
                    .Subscribe()
                    .AddTo(this._flipTimers);
            }

            // Removes the latest sweat effect, which was placed for the old facing side.
            if (this._sweatParticle != null)
            {
                Destroy(this._sweatParticle.gameObject);
            }
        }
    }
}
