/*
 * Runs one level of a line-drawing puzzle. On start it reads the retry argument from scene
 * navigation and builds the level from resource data, or in editor mode collects the characters
 * and hint lines already in the scene; it may then show hints and tutorial images before switching
 * the state to Playing. While playing, Update turns mouse drags into a DrawLine, and draws a ghost
 * line instead where the stroke would cross an obstacle, UI, a line or a character. On release the
 * line is committed, characters and frozen obstacles become dynamic, and the total ink used feeds
 * the star rating. GameStateProperty drives the ending: GameClear (set by Win) moves and zooms the
 * camera and then opens the result flow, while GameOver schedules Restart, which reloads the game
 * scene with a higher retry count.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using _DrawDotGame.Scripts.Arguments;
using _DrawDotGame.Scripts.Gameplay.Character;
using _DrawDotGame.Scripts.Gameplay.Line;
using _DrawDotGame.Scripts.Gameplay.Obstacle;
using _DrawDotGame.Scripts.LevelEditor;
using _DrawDotGame.Scripts.Manager;
using _DrawDotGame.Scripts.Saving;
using _DrawDotGame.Scripts.ScriptableObjects;
using _DrawDotGame.Scripts.Services;
using _DrawDotGame.Scripts.Ui;
using _DrawDotGame.Scripts.Ui.Screen;
using Game.Scripts.Ads;
using AlriLin.DI;
using AlriLin.Procedure.Scene;
using AlriLin.Semantic;
using JALRERA.Manager.Analytics;
using TapticPlugin;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

namespace _DrawDotGame.Scripts.Gameplay
{
	public class GameManager : MonoBehaviour
	{
		/// <summary>
		/// PlayerPrefs key for the level to play next; LastSelectedLevel reads 1 when nothing is
		/// stored.
		/// </summary>
		private const string LAST_SELECTED_LEVEL_KEY = "LAST_SELECTED_LEVEL";

		/// <summary>
		/// Coin price of a hint, charged only when the player holds fewer hint items than
		/// HINT_ITEM_REQUIRED_HINT.
		/// </summary>
		private const short COIN_PER_HINT = 100;
		private const short HINT_ITEM_REQUIRED_HINT = 1;

		/// <summary>
		/// World-space thickness used for the side-ray offsets in IsObstacleHit, for hint collider
		/// boxes, and as the minimum stroke length below which a dot is placed instead.
		/// </summary>
		private const float DRAW_LINE_WIDTH = 0.1f;

		/// <summary>
		/// AfterDraw is raised on it once per committed stroke; other code sees it read-only
		/// through GamePlayEvent.
		/// </summary>
		private readonly GamePlayEvent _gamePlayEvent = new GamePlayEvent();

		/// <summary>
		/// Built in Start for LastSelectedLevel; collects stars and the first-win flag and is
		/// handed to the GameEnd scene.
		/// </summary>
		private GameResultArgument _gameResultArgument;
		/// <summary>
		/// Carried through Restart so the retry count and paid-hint flag survive a reload.
		/// </summary>
		private GameRetryArgument _gameRetryArgument;

		[SerializeField]
		private Mode _mode;

		[SerializeField]
		private Canvas _canvas;
		[SerializeField]
		private Transform _levelParent;
		[SerializeField]
		private GameObject _characterPrefab;
		[SerializeField]
		private ObstacleManager _obstacleManager;
		[SerializeField]
		private ParticleSystem _explores;
		[SerializeField]
		private ParticleSystem _winning;
		[SerializeField]
		private GameObject _dotPrefab;
		[SerializeField]
		private DrawLine _drawLinePrefab;
		[SerializeField]
		private DrawLine _ghostLinePrefab;
		[SerializeField]
		private HintLine _hintLinePrefab;

		/// <summary>
		/// Editor-mode counter: each ShowHint call increments it first, so the first call draws the
		/// HintLine with Index 1.
		/// </summary>
		private int _hintIndex;
		/// <summary>
		/// Sum of committed stroke lengths, plus DRAW_LINE_WIDTH for each dot; the stroke in
		/// progress is added on top when DrawLineProperty is published.
		/// </summary>
		private float _totalLineLength;
		/// <summary>
		/// Non-null only while a stroke is being dragged, which is what IsDrawLine reports.
		/// </summary>
		private DrawLine _drawLine;
		/// <summary>
		/// Preview drawn while the pointer is blocked; it never adds to the ink total.
		/// </summary>
		private DrawLine _ghostLine;

		/// <summary>
		/// Filled by CreateLevel from level data, or from scene instances in editor mode; their
		/// bodies stay kinematic until a stroke is released.
		/// </summary>
		private List<CharacterController> _characterControllers = new List<CharacterController>();

		/// <summary>
		/// Start forces Prepare and then Playing; Win sets GameClear, GameOver sets GameOver and
		/// Restart sets Restart. Update ignores input unless the state is Playing.
		/// </summary>
		public readonly ReactiveProperty<GameState> GameStateProperty = new ReactiveProperty<GameState>(GameState.Prepare);
		/// <summary>
		/// Ink used so far in world units, including the stroke being drawn; Start maps it to
		/// result stars.
		/// </summary>
		public readonly FloatReactiveProperty DrawLineProperty = new FloatReactiveProperty();

		public IGamePlayEventGetter GamePlayEvent
		{
			get { return _gamePlayEvent; }
		}

		public static int LastSelectedLevel
		{
			get { return PlayerPrefs.GetInt(LAST_SELECTED_LEVEL_KEY, 1); }
			set { PlayerPrefs.SetInt(LAST_SELECTED_LEVEL_KEY, value); }
		}

		public GameObject CharacterPrefab
		{
			get { return _characterPrefab; }
		}

		public HintLine HintLinePrefab
		{
			get { return _hintLinePrefab; }
		}

		public ParticleSystem Explores { get { return _explores; } }
		public ParticleSystem Winning { get { return _winning; } }

		public bool IsEditMode
		{
			get { return _mode == Mode.LevelEditorMode; }
		}

		public bool IsGamePlaying
		{
			get { return GameStateProperty.Value == GameState.Playing; }
		}

		public LevelData CurrentLevelData { get; private set; }

		private bool IsDrawLine
		{
			get { return _drawLine != null; }
		}

		private HintButton _hintButton;
		private HintButton HintButton
		{
			get
			{
				// Looked up once and cached; Unity's bool conversion treats a destroyed button as
				// missing, so the search runs again after that.
				return _hintButton
					? _hintButton
					: _hintButton = FindObjectOfType<HintButton>();
			}
		}

		private Pencil _pencil;

		private static Vector2 MouseOnScreenToWorldPoint
		{
			get
			{
				// Positions are floored to 0.01 world units so a still pointer gives equal points,
				// which Update compares. E.g. 1.2345 becomes 1.23, and -0.005 becomes -0.01
				// because Floor rounds down.
				var mousePosition = (Vector2)Camera.main.ScreenToWorldPoint(Input.mousePosition);
				mousePosition.x = Mathf.Floor(mousePosition.x * 100f) / 100f;
				mousePosition.y = Mathf.Floor(mousePosition.y * 100f) / 100f;
				return mousePosition;
			}
		}

		private void Awake()
		{
			// Scales the orthographic size by reference aspect over screen aspect so the visible
			// width matches a 750×1334 layout. E.g. on 1125×2436 (aspect 0.462) the ratio is
			// 0.821, so the size grows by 1.217 and only extra height is shown.
			var aspectRatio = (float)Screen.width / Screen.height;
			var ratio = aspectRatio / (750f / 1334f);
			Camera.main.orthographicSize *= 1 / ratio;
		}

		private void Start()
		{
			var sceneFlow = this.GetManager<SceneFlow>();
			// The cast yields null when the latest argument is not a retry argument, so a default
			// one is substituted next.
			_gameRetryArgument = sceneFlow.NavigationService.LatestArgument as GameRetryArgument;
			_gameRetryArgument = _gameRetryArgument ?? new GameRetryArgument();

			Database<UserDatabase>.Instance.StageCoinRecord.ResetPreGetCoin();
			// The played level is fixed here; Win later advances LastSelectedLevel, but this
			// argument keeps the level that was played.
			_gameResultArgument = new GameResultArgument(LastSelectedLevel);
			ShowInterstitialAd();

			// The pencil cursor is created under the canvas once its resource loads; Update drives
			// its state as strokes start, move, pause and finish.
			Pencil.LoadResourcesAsObservable().Subscribe(pencil =>
			{
				_pencil = Instantiate(pencil, _canvas.transform);
				_pencil.transform.localScale = Vector3.one;
				_pencil.PencilState = Pencil.State.Idle;
			});

			GameStateProperty.SetValueAndForceNotify(GameState.Prepare);

			GameStateProperty.Subscribe(state =>
			{
				switch (state)
				{
					case GameState.Playing:
						break;
					case GameState.GameClear:
					{
						if (TapticManager.IsSupport ()
						    && !SoundManager.Instance.IsVibrateOff ())
						{
							TapticManager.Impact(ImpactFeedback.Heavy);
						}
						// The camera moves to the midpoint of the first and last player characters
						// in list order while keeping its own z. E.g. players at (-2,0) and (4,2)
						// give a centre of (1,1).
						var players = _characterControllers.FindAll(ctrl => ctrl.IsPlayer);
						var firstPos = players.First().transform.localPosition;
						var lastPos = players.Last().transform.localPosition;
						var centerPos = firstPos + (lastPos - firstPos) / 2f;
						centerPos.z = Camera.main.transform.localPosition.z;
						iTween.MoveTo(Camera.main.gameObject, iTween.Hash(
							"position", centerPos,
							"time", 1f,
							"easetype", iTween.EaseType.easeOutQuad));

						// Eases orthographicSize toward 9 each frame; the subscription lives as
						// long as the camera object, not this component.
						this.UpdateAsObservable().Subscribe(_ =>
						{
							Camera.main.orthographicSize = iTween.FloatUpdate(Camera.main.orthographicSize, 9f, 0.75f);
						}).AddTo(Camera.main.gameObject);

						// The result UI opens after one second, when the one-second camera move is
						// finished.
						Invoke("ShowUIWhenWin", 1f);

						break;
					}
					case GameState.GameOver:
						// The level reloads one second after a failure.
						Invoke("Restart", 1f);
						break;
				}
			}).AddTo(this);

			DrawLineProperty
				.Where(draw => 0 < draw && !IsEditMode)
				.Subscribe(draw =>
				{
					// Fraction of ink left: 0.7 or more leaves the stars unchanged, from 0.4 up to
					// 0.7 gives 2, and below 0.4 gives 1. E.g. with maxLength 10 and 5 used the
					// ratio is 0.5, giving 2 stars. Zero values and editor mode are filtered out
					// above.
					var remainingInkRatio = 1f - draw / CurrentLevelData.maxLength;
					if (remainingInkRatio < 0.7f)
					{
						_gameResultArgument.ResultStars = (remainingInkRatio < 0.4f) ? 1 : 2;
					}
				})
				.AddTo(this);

			if (IsEditMode)
			{
				// In editor mode the level already exists in the scene, so characters and hint
				// lines are gathered instead of built, and hint colliders are wired at once.
				_characterControllers.Clear();
				_characterControllers.AddRange(FindObjectsOfType<CharacterController>());
				_characterControllers.ForEach(controller => controller.Initialize());

				FindObjectsOfType<HintLine>().ToList().ForEach(CreateHintLineCollider);
				SetupHintLineCollider();
			}
			else
			{
				// The level is chosen by level number; Find returns null when no entry matches.
				var levelDatas = LevelManager.LoadLevelDataFromResource();
				CurrentLevelData = levelDatas.ToList()
					.Find(ld => ld.levelNumber == _gameResultArgument.PlayLevel);

				CreateLevel();

				// Hints are shown free on a retry after a paid hint, or on an uncleared level
				// whose hint data is visible; && binds tighter than ||.
				if (_gameRetryArgument.UsingHint ||
				    CurrentLevelData.hintData.visible && (!LevelManager.IsLevelCleared(LastSelectedLevel)))
				{
					ShowHint(true);
					if (_gameResultArgument.PlayLevel == 1)
					{
						// On level 1 the pencil loops along the first hint line; TakeWhile
						// completes on the first frame a stroke exists, and that completion
						// disposes the loop.
						var disposable = Observable.Repeat(_pencil.MovePencilAnimationAsObservable(CurrentLevelData.hintData.hintLines.First().linePositions))
							.Subscribe()
							.AddTo(this);
						this.UpdateAsObservable()
							.TakeWhile(_ => !IsDrawLine)
							.DoOnCompleted(() =>
							{
								disposable.Dispose();
							})
							.Subscribe();
					}
				}
			}

			GameStateProperty.SetValueAndForceNotify(GameState.Playing);

			// Obstacle中で Kinematicが 無い奴を取得
			GameObject.FindGameObjectsWithTag("Obstacle").ToList().ForEach(o =>
			{
				// These bodies stay frozen until a stroke is released; Update and editor-mode
				// ShowHint make them dynamic again.
				var rigidbody = o.GetComponent<Rigidbody2D>();
				if (rigidbody == null || rigidbody.isKinematic) return;

				_listObstacleNonKinematic.Add(rigidbody);
				rigidbody.isKinematic = true;
			});

			//チュートリアル画像の表示
			if (_gameRetryArgument.RetryCount != 0 || !LevelManager.TutorialSettings.IsEnable)
			{
				// Tutorial images appear only on the first attempt and only when tutorials are
				// enabled.
				return;
			}

			if (LevelManager.TutorialSettings.StandardLevels.Levels.Contains(_gameResultArgument.PlayLevel) ||
			    LevelManager.TutorialSettings.ExpandLevels.Levels.Contains(_gameResultArgument.PlayLevel))
			{
				var tutorialTable = Instantiate(Resources.Load<TutorialTable>("Tutorials/TutorialTable"));

				// Expanded levels get a random pattern, since ordering by fresh GUIDs shuffles the
				// list; standard levels get the pattern whose StageIndex equals the level number.
				var index = LevelManager.TutorialSettings.ExpandLevels.Levels.Contains(_gameResultArgument.PlayLevel)
					? tutorialTable.ImagePatternList.OrderBy(x => Guid.NewGuid()).Take(1).Single()
					: tutorialTable.ImagePatternList.Find(data => data.StageIndex == _gameResultArgument.PlayLevel);

				Screens.ShowTutorialImageSetAsObservable(new Screens.TutorialImageSet(
					index.GoodIndex,
					index.BadIndex))
					.Subscribe();
			}
		}

		/// <summary>
		/// isCollected means the reward ad finished: the level is then saved with 3 stars,
		/// overriding the stars saved in Win, before the GameEnd scene is loaded additively with
		/// the result argument.
		/// </summary>
		private void NextGameEndScene(bool isCollected = false)
		{
			if (isCollected)
			{
				LevelManager.LevelClear(_gameResultArgument.PlayLevel, 3);
				_gameResultArgument.ResultStars = 3;
			}

			this.GetManager<KpiManager>().StageRecord.LevelUp(_gameResultArgument.PlayLevel);

			this.GetManager<SceneFlow>().NavigationService.Navigator.MoveNavigate
				.NavigateAsyncAsObservable(SceneInfo.SceneEnum.GameEnd, _gameResultArgument, LoadSceneMode.Additive)
				.Subscribe();
		}

		/// <summary>
		/// Does nothing unless the state is Playing, so only the first call per level counts.
		/// </summary>
		public void Win()
		{
			if (!IsGamePlaying)
			{
				return;
			}

			// Must be read before LevelClear below marks the level as cleared.
			_gameResultArgument.IsFirstWin = !LevelManager.IsLevelCleared(_gameResultArgument.PlayLevel);

			LevelManager.LevelClear(_gameResultArgument.PlayLevel, _gameResultArgument.ResultStars);
			GameStateProperty.SetValueAndForceNotify(GameState.GameClear);
			SoundManager.Instance.PlaySound(SoundManager.Instance.win);

			// Advances the saved level, capped at the total; e.g. winning level 50 of 50 keeps 50.
			LastSelectedLevel = Math.Min(LastSelectedLevel + 1, LevelManager.TotalLevelCountFromResource);

			Database<UserDatabase>.Instance.StageCoinRecord.ApplyGotCoin();
			Database<UserDatabase>.Instance.StageCoinRecord.SaveAsObservable().Subscribe().AddTo(this);

			// In editor mode the camera move and ShowUIWhenWin still follow from the GameClear
			// state.
			if (IsEditMode)
			{
				return;
			}

			var conveyors = FindObjectsOfType<ConveyorController>().ToList();
			// Assigning each conveyor's size to itself runs the Size setter again before physics
			// is stopped.
			conveyors.ForEach(conveyor => conveyor.Size = conveyor.Size);

			// Freezes every body so the scene stays still for the screenshot and the camera zoom.
			StopAllPhysics();
			ScreenshotManager.SaveScreenshotAsObservable(_gameResultArgument.PlayLevel, true).Subscribe();
		}

		/// <summary>
		/// Not guarded by the game state; the GameOver state schedules Restart after one second.
		/// </summary>
		public void GameOver()
		{
			GameStateProperty.SetValueAndForceNotify(GameState.GameOver);
			SoundManager.Instance.PlaySound(SoundManager.Instance.gameOver, false);
		}

		public void Restart()
		{
			if (IsEditMode)
			{
				return;
			}

			GameStateProperty.SetValueAndForceNotify(GameState.Restart);
			// Resets the saved level to the one just played, undoing any advance made by Win, so
			// the same level reloads.
			LastSelectedLevel = _gameResultArgument.PlayLevel;
			// A non-zero count makes Start skip tutorials on the reload.
			_gameRetryArgument.RetryCount++;

			this.GetManager<SceneFlow>().NavigationService.Navigator.MoveNavigate
				.NavigateAsyncAsObservable(SceneInfo.SceneEnum.Game, _gameRetryArgument, LoadSceneMode.Additive)
				.Subscribe();
		}

		/// <summary>
		/// Called by name through Invoke from the GameClear handler.
		/// </summary>
		private void ShowUIWhenWin()
		{
			if (IsEditMode)
			{
				Restart();
				return;
			}

			// Only a 2-star result with a reward ad available offers the extra star; a finished ad
			// gives 3 stars, while an ad error or declining continues with 2.
			if (_gameResultArgument.ResultStars == 2 && this.GetManager<AdManager>().CanShowRewardMovie)
			{
				Screens.ShowCollectStarAsObservable(isCollect =>
					{
						if (isCollect)
						{
							// The empty error handler on Subscribe stops the ad failure from being
							// rethrown; DoOnError has already moved on to the result scene.
							this.GetManager<AdManager>().ShowRewardMovieAsObservable()
								.DoOnError(exception =>
								{
									NextGameEndScene();
								})
								.DoOnCompleted(() =>
								{
									NextGameEndScene(true);
								})
								.Subscribe(_ => { }, _ => { });
						}
						else
						{
							NextGameEndScene();
						}
					})
					.Subscribe()
					.AddTo(this);
			}
			else
			{
				NextGameEndScene();
			}
		}

		private void ShowInterstitialAd()
		{
			// No interstitial in editor mode, after ads are removed, or for levels below 10.
			if (IsEditMode
				|| StoreUI.IsPurchasedRemoveAd
				|| _gameResultArgument.PlayLevel < 10)
			{
				return;
			}

			// Music is paused for the ad and resumed whether it completes or fails.
			SoundManager.Instance.PauseMusic();

			this.GetManager<AdManager>().ShowInterstitialAsObservable()
				.DoOnError(ex =>
				{
					SoundManager.Instance.ResumeMusic();
				})
				.DoOnCompleted(() =>
				{
					SoundManager.Instance.ResumeMusic();
				})
				.Subscribe();
		}

		static bool IsUGUIHit(Vector3 scrPos)
		{
			// True when any EventSystem raycaster reports a hit at this screen position, i.e. the
			// pointer is over UI.
			var pointer = new PointerEventData(EventSystem.current)
			{
				position = scrPos
			};
			var results = new List<RaycastResult>();

			EventSystem.current.RaycastAll(pointer, results);

			return (0 < results.Count)
				   ;
		}

		private bool IsObstacleHit(Vector2 point)
		{
			// The tested segment runs from the stroke's last point to the pointer, or has zero
			// length when no stroke or point exists yet.
			var lastPoint = _drawLine != null
				? (_drawLine.IsCurrentDrawPointInfinity ? point : _drawLine.CurrentDrawPoint)
				: point;
			var center = (lastPoint + point) / 2f;
			var size = new Vector3((point - lastPoint).magnitude, DRAW_LINE_WIDTH, DRAW_LINE_WIDTH);
			var direction = (point - lastPoint).normalized;
			// The perpendicular of the direction; the two side rays are offset by half the line
			// width along it.
			var perpendicular = new Vector2(-direction.y, direction.x);
			// Three parallel rays, one central and two offset by half the line width, start one
			// segment length behind the centre, half a segment before lastPoint, and run up to
			// point. E.g. lastPoint (0,0) and point (2,0) give start (-1,0), side starts
			// (-1,±0.05) and distance 3.
			var start = center + -direction * size.x;
			var start2 = center + perpendicular * (size.y / 2f) + -direction * size.x;
			var start3 = center + -perpendicular * (size.y / 2f) + -direction * size.x;
			var distance = (point - start).magnitude;

			var hit = Physics2D.Raycast(start, direction, distance);
			var hit2 = Physics2D.Raycast(start2, direction, distance);
			var hit3 = Physics2D.Raycast(start3, direction, distance);

			if (hit.collider != null || hit2.collider != null || hit3.collider != null)
			{
				var toDrawPos = lastPoint - point;
				var toDrawPosDistance = toDrawPos.magnitude;

				// A forward hit counts only if a reverse ray from point back to lastPoint also
				// hits something.
				if (Physics2D.Raycast(point, toDrawPos / toDrawPosDistance, toDrawPosDistance).collider != null)
				{
					// The central ray's hit is preferred, then the left and then the right side.
					var hitObject = hit.collider != null
						? hit.collider.gameObject
						: hit2.collider != null
							? hit2.collider.gameObject
							: hit3.collider.gameObject;

					// Obstacles block unless they carry a Coin, lines and characters always block,
					// and any other tag does not.
					switch (hitObject.transform.tag)
					{
						case "Obstacle":
							return hitObject.transform.GetComponent<Coin>() == null;
						case "Line":
						case "Character":
							return true;
						default:
							return false;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Obstacle bodies that were dynamic at load and are kept kinematic until a stroke ends.
		/// </summary>
		private List<Rigidbody2D> _listObstacleNonKinematic = new List<Rigidbody2D>();

		/// <summary>
		/// Becomes true after the first committed stroke and is only ever set once.
		/// </summary>
		public BoolReactiveProperty IsDrew = new BoolReactiveProperty();

		private void CreateLevel()
		{
			// Characters are spawned kinematic; obstacle ids are matched by prefab name, with the
			// first match winning.
			_characterControllers.Clear();

			if (CurrentLevelData.listCharacterdData != null
			    && 0 < CurrentLevelData.listCharacterdData.Count)
			{
				CurrentLevelData.listCharacterdData.ForEach(characterData =>
				{
					var character = Instantiate(_characterPrefab, characterData.position,
						Quaternion.identity);
					var characterController = character.GetComponent<CharacterController>();
					characterController.CanMove = characterData.canMove;
					characterController.BodyColor = characterData.bodyColor;
					characterController.Direction = characterData.direction;
					characterController.Type = characterData.type;
					characterController.Rigidbody2D.isKinematic = true;
					_characterControllers.Add(characterController);
					character.transform.SetParent(_levelParent);
				});

				_characterControllers.ForEach(controller => controller.Initialize());
			}

			// Obstacle ids with no matching prefab are skipped without an error.
			foreach (var obstacleData in CurrentLevelData.listObstacleData)
			{
				foreach (var obstacle in _obstacleManager.obstacles)
				{
					if (obstacle.name.Equals(obstacleData.id))
					{
						var obstacleObject = Instantiate(obstacle, obstacleData.position,
							obstacleData.rotation);
						obstacleObject.transform.localScale = obstacleData.scale;
						var individual = obstacleObject.GetComponent<IIndividualData>();
						if (null != individual)
						{
							// Obstacles implementing IIndividualData restore their own settings
							// from the stored JSON.
							individual.ApplyJson(obstacleData.IndividualJson);
						}

						if (obstacle.name.Equals("Conveyor"))
						{
							var conveyorController = obstacleObject.GetComponent<ConveyorController>();
							if (conveyorController != null)
							{
								conveyorController.Size = obstacleData.contentsSize;
								conveyorController.RotateSpeed = obstacleData.rotatingSpeed;
								conveyorController.RotateDirection = obstacleData.rotateDirection;
							}
						}

						obstacleObject.transform.SetParent(_levelParent);
						break;
					}
				}
			}
		}

		private void Update()
		{
			// On press it starts or extends a stroke, and on release it commits it; nothing
			// happens outside the Playing state.
			if (!IsGamePlaying)
			{
				return;
			}

			if (Input.GetMouseButton(0))
			{
				var mousePosition = MouseOnScreenToWorldPoint;

				// First frame of a press: a stroke starts only if the pointer is clear of blocking
				// objects and UI, and the hint button is then hidden.
				if (_drawLine == null)
				{
					// DrawLine前の処理
					if (IsObstacleHit(mousePosition))
					{
						return;
					}

					if (IsUGUIHit(Input.mousePosition))
					{
						return;
					}

					if (HintButton != null)
					{
						HintButton.gameObject.SetActive(false);
					}

					_drawLine = Instantiate(_drawLinePrefab, Vector3.zero, Quaternion.identity);

					_pencil.PencilState = Pencil.State.WriteStart;
				}
				else
				{
					// Exact equality works because positions are snapped to 0.01; a still pointer
					// only sets the pencil to wait.
					if (_drawLine.CurrentDrawPoint.Equals(mousePosition))
					{
						_pencil.PencilState = Pencil.State.WriteWait;
						return;
					}

					_pencil.PencilState = Pencil.State.Writing;

					// DrawLine中の処理
					if (TapticManager.IsSupport ()
					    && !SoundManager.Instance.IsVibrateOff ())
					{
						TapticManager.Selection ();
					}

					// ・障害物、アイコンに触れていたら、GhostLineを起動
					if (IsUGUIHit(Input.mousePosition) || IsObstacleHit(mousePosition))
					{
						// The ghost starts at the stroke's last real point, or at the pointer when
						// the stroke has no point yet.
						var position = _drawLine.IsCurrentDrawPointInfinity ? mousePosition : _drawLine.CurrentDrawPoint;

						if (_ghostLine == null)
						{
							_ghostLine = Instantiate(_ghostLinePrefab, Vector3.zero, Quaternion.identity);
							_ghostLine.CurrentDrawPoint = position;
						}
						else
						{
							// With at most two points the ghost is reset to a straight segment
							// from the last real point to the pointer.
							if (_ghostLine.DrawPositions.Count <= 2)
							{
								_ghostLine.DrawPositions.Clear();
								_ghostLine.DrawPositions.Add(position);
								_ghostLine.DrawPositions.Add(mousePosition);
							}
							else
							{
								_ghostLine.CurrentDrawPoint = position;
							}

							_ghostLine.ApplyLinePositions();
						}
					}
					else
					{
						if (_ghostLine != null)
						{
							Destroy(_ghostLine.gameObject);
						}

						// Only unblocked positions extend the real stroke.
						_drawLine.CurrentDrawPoint = mousePosition;
						// The published length includes the stroke in progress, so the stars
						// update while drawing.
						DrawLineProperty.SetValueAndForceNotify(_totalLineLength + _drawLine.LineLength);
					}
				}
			}
			else if (Input.GetMouseButtonUp(0) && IsDrawLine)
			{
				var mousePosition = MouseOnScreenToWorldPoint;

				if (_drawLine == null)
				{
					return;
				}

				_pencil.PencilState = Pencil.State.Finish;

				// The release point is added unless the pointer has not moved or a ghost shows the
				// path was blocked.
				if (!_drawLine.CurrentDrawPoint.Equals(mousePosition) && _ghostLine == null)
				{
					_drawLine.CurrentDrawPoint = mousePosition;
				}

				if (_ghostLine != null)
				{
					Destroy(_ghostLine.gameObject);
				}

				//すべてのキャラクターは描いた直後から動けるように。
				_characterControllers.ForEach(controller => controller.Rigidbody2D.isKinematic = false);

				// 引いたラインの確定
				// 線が引けていない場合、小さい点を生成
				var lineLength = _drawLine.LineLength;
				GameObject dot = null;
					
				// A stroke shorter than DRAW_LINE_WIDTH becomes a dot at the release point and is
				// charged DRAW_LINE_WIDTH extra; e.g. a 0.04 stroke counts as 0.14.
				if (lineLength < DRAW_LINE_WIDTH)
				{
					Destroy(_drawLine);
					dot = Instantiate(_dotPrefab, new Vector2(mousePosition.x, mousePosition.y), Quaternion.identity);
					lineLength += DRAW_LINE_WIDTH;
				}

				_totalLineLength += lineLength;

				// A real stroke is finalised with Provide and cloned; the clone stays in the scene
				// and the working object is destroyed.
				if (_drawLine != null && dot == null && 0 < _drawLine.DrawPositions.Count)
				{
					_drawLine.Provide();
					Instantiate(_drawLine.gameObject);

					Destroy(_drawLine.gameObject);
				}
				else
				{
					Destroy(_drawLine.gameObject);
				}

				if (TapticManager.IsSupport ()
				    && !SoundManager.Instance.IsVibrateOff ())
				{
					TapticManager.Impact (ImpactFeedback.Medium);
				}

				DrawLineProperty.SetValueAndForceNotify(_totalLineLength);
				// Obstacles frozen in Start are made dynamic once the stroke is committed.
				_listObstacleNonKinematic.ForEach(rigid => rigid.isKinematic = false);

				_gamePlayEvent.AfterDraw();

				if (!IsDrew.Value)
				{
					IsDrew.SetValueAndForceNotify(true);
				}
			}
		}

		private static void StopAllPhysics()
		{
			// Every Rigidbody2D in the scene is made kinematic and removed from the simulation.
			FindObjectsOfType<Rigidbody2D>()
				.ToObservable()
				.Subscribe(rigid =>
				{
					rigid.bodyType = RigidbodyType2D.Kinematic;
					rigid.simulated = false;
				});
		}

		/// <summary>
		/// In gameplay mode it returns false only when the player has too few coins and too few
		/// hint items; editor mode draws the next indexed hint as a real line.
		/// </summary>
		public bool ShowHint(bool isFree = false)
		{
			if (_mode == Mode.GameplayMode)
			{
				if (HintButton != null)
				{
					HintButton.gameObject.SetActive(false);
				}

				if (!isFree)
				{
					// E.g. 80 coins and 0 items returns false, while 80 coins and 1 item spends
					// the item; items are always spent before coins.
					if (Database<UserDatabase>.Instance.CoinRecord.CoinCount.Value < COIN_PER_HINT
					    && Database<UserDatabase>.Instance.HintRecord.Hint.HintCount.Value < HINT_ITEM_REQUIRED_HINT)
					{
						return false;
					}

					// Remembered so a retry of this level shows the hints for free.
					_gameRetryArgument.UsingHint = true;

					if (HINT_ITEM_REQUIRED_HINT <= Database<UserDatabase>.Instance.HintRecord.Hint.HintCount.Value)
					{
						Database<UserDatabase>.Instance.HintRecord.UpdateHintCountAsObservable(-HINT_ITEM_REQUIRED_HINT)
							.Subscribe()
							.AddTo(this);
					}
					else
					{
						Database<UserDatabase>.Instance.CoinRecord.UpdateCoinCountAsObservable(-COIN_PER_HINT)
							.Subscribe()
							.AddTo(this);
					}
				}

				// Each hint line is drawn under the level and given trigger colliders, and then
				// every hint collider is wired.
				CurrentLevelData.hintData.hintLines.ForEach(hintLine =>
				{
					var line = Instantiate(_hintLinePrefab, Vector3.zero, Quaternion.identity);
					line.Color = hintLine.color;
					line.LinePositions = hintLine.linePositions;
					line.transform.SetParent(_levelParent);
					CreateHintLineCollider(line);
				});
				SetupHintLineCollider();

				return true;
			}

			// Edit時
			++_hintIndex;
			InstantiateHint(FindObjectsOfType<HintLine>().First(hintLine => hintLine.Index == _hintIndex));

			// Frozen obstacles are released as if a stroke had ended.
			_listObstacleNonKinematic.ForEach(rigid => rigid.isKinematic = false);

			return true;
		}

		private void InstantiateHint(HintLine hintLine)
		{
			// Turns the hint's points into a committed line, dropping z, with the same
			// clone-then-destroy step Update uses.
			_drawLine = Instantiate(_drawLinePrefab, Vector3.zero, Quaternion.identity);
			_drawLine.DrawPositions = hintLine.LinePositions
				.ConvertAll(vec3 => new Vector2(vec3.x, vec3.y));
			_drawLine.ApplyBoxColliders();
			_drawLine.Provide();
			Instantiate(_drawLine.gameObject);

			Destroy(_drawLine.gameObject);
		}

		private static void CreateHintLineCollider(HintLine hintLine)
		{
			// Each consecutive point pair gets a disabled trigger box under an unnamed container
			// child; Aggregate returns p2 so pairs chain. E.g. (0,0) and (3,4) give one box
			// centred at (1.5,2), 5 long, aligned with (0.6,0.8).
			var hintLineGameObject = new GameObject();
			hintLineGameObject.transform.SetParent(hintLine.gameObject.transform);

			hintLine.LinePositions.Aggregate((p1, p2) =>
			{
				var obj = new GameObject("HintCollider") { tag = "HintCollider" };
				var trans = obj.transform;
				trans.position = (p1 + p2) / 2f;
				trans.right = (p2 - p1).normalized;
				trans.SetParent(hintLineGameObject.transform);
				var col = obj.AddComponent<BoxCollider2D>();
				col.size = new Vector3((p2 - p1).magnitude, DRAW_LINE_WIDTH, DRAW_LINE_WIDTH);
				col.isTrigger = true;
				col.enabled = false;
				return p2;
			});
		}

		/// <summary>
		/// HintLinePositionsにヒントラインの当たり判定を設定
		/// </summary>
		private void SetupHintLineCollider()
		{
			// Finds every HintCollider-tagged object in the scene, across all hint lines.
			var colliderGameObjects = GameObject.FindGameObjectsWithTag("HintCollider");
			SetupToggleOfHintLineCollider(colliderGameObjects);

			// Containers are the unnamed parents made by CreateHintLineCollider, and each
			// container's parent is its HintLine.
			var colliderContainers = colliderGameObjects.Select(hintCollider => hintCollider.transform.parent.gameObject).Distinct();

			var subjects = colliderContainers.Select(colliderContainer =>
			{
				// The first contact destroys the hint line and the root of the touching line, then
				// redraws the hint's exact shape as a real line.
				var subject = new Subject<Collider2D>();

				subject.Take(1).Subscribe(other =>
				{
					Destroy(colliderContainer.transform.parent.gameObject);
					Destroy(other.gameObject.transform.root.gameObject);

					InstantiateHint(colliderContainer.transform.parent.gameObject.GetComponent<HintLine>());
				}).AddTo(colliderContainer);

				return subject;
			});

			Func<Subject<Collider2D>, int, IEnumerable<GameObject>> selectCollider = (_, i) =>
			{
				// Maps the i-th subject to every object under the i-th container, including the
				// container itself, by enumerating colliderContainers again in the same order.
				var collidersOfContainer = colliderContainers.Skip(i).First();
				return collidersOfContainer.GetComponentsInChildren<Transform>().Select(t => t.gameObject);
			};

			// Each collider passes its first contact with a Line to its container's subject;
			// Count() enumerates the lazy query so the subscriptions are actually made.
			subjects.SelectMany(selectCollider, (sbj, colliderObj) =>
			{
				return colliderObj.OnTriggerEnter2DAsObservable()
					.Where(other => other.gameObject.tag == "Line")
					.Take(1)
					.Subscribe(sbj.OnNext);
			}).Count();
		}

		private void SetupToggleOfHintLineCollider(GameObject[] colliderGameObjects)
		{
			// Hint colliders are enabled on the frame a stroke is released and disabled one frame
			// later, so only a line just committed can trigger them.
			var onMouseButtonUp = this.UpdateAsObservable()
				.Where(_ => Input.GetMouseButtonUp(0) && IsDrawLine);

			var colliders = colliderGameObjects.ToObservable()
				.Where(o => o != null)
				.Select(o => o.GetComponent<Collider2D>());

			onMouseButtonUp.Subscribe(_ =>
			{
				colliders.Subscribe(c => c.enabled = true);
			});

			onMouseButtonUp
				.DelayFrame(1)
				.Subscribe(_ =>
				{
					colliders.Subscribe(c => c.enabled = false);
				});
		}
	}
}
