/*
 * Moving platform that reads its path, size, speed and animation mode from LiftValue and pushes
 * them into the path follower and the line drawer. It starts moving only after GameManager's
 * after-drawing event fires. From then on, each physics step hands the follower this rigidbody and
 * a per-step distance. ApplyJson overwrites the settings and reapplies them.
 */
using System;
using System.Linq;
using UniRx;
using UniRx.Triggers;
using UnityEngine;

namespace _DrawDotGame.Scripts.Gameplay.Obstacle {
  [Serializable]
  [RequireComponent(typeof(LiftMoveRigidbody2D), typeof(LiftLine))]
  [RequireComponent(typeof(Rigidbody2D), typeof(SpriteRenderer), typeof(BoxCollider2D))]
  public class Lift : MonoBehaviour, IIndividualData {


    [SerializeField]
    private Rigidbody2D _rigidbody2D;
    [SerializeField]
    private SpriteRenderer _renderer;
    [SerializeField]
    private BoxCollider2D _collider2D;
    [SerializeField]
    private LiftMoveRigidbody2D _liftMoveRigidbody2d;
    [SerializeField]
    private LiftLine _liftLine;

    [Header("Lift Settings")]
    [SerializeField]
    private LiftValue _value = new LiftValue();

    public string JsonData => JsonUtility.ToJson(_value);
    /// <summary>
    /// Inside FixedUpdate, Unity returns the fixed step for Time.deltaTime, so SpeedPerSecond 1
    /// with a 0.02 s step moves 0.02 units per step.
    /// </summary>
    private float MoveSpeed => _value.SpeedPerSecond * Time.deltaTime;

    private void Start() {
      ApplySettings();
      var game = FindObjectOfType<GameManager>();
      game.GamePlayEvent.OnAfterDrawingAsObservable
      .Subscribe(_ => {
        // Kinematic so that forces no longer move the platform while MovePosition drives it.
        _rigidbody2D.isKinematic = true;
        this.FixedUpdateAsObservable()
        .Subscribe(__ => {
          _liftMoveRigidbody2d.FixedMovePosition(_rigidbody2D, transform, MoveSpeed);
        })
        .AddTo(this);
      })
      .AddTo(this);
    }

    private void ApplySettings() {
      ApplySize();
      ApplyPath();
      ApplyIsAwakeStartPosition();
      ApplyLiftAnimation();
    }

    private void ApplyPath() {
      _liftMoveRigidbody2d.Path = _value.Vectors;
      _liftLine.LinePosition = _value.Vectors;
    }

    private void ApplySize() {
      if (_value.Size.x < 0.8f) {
        _value.Size.x = 0.8f;
      }
      if (_value.Size.y < 0.8f) {
        _value.Size.y = 0.8f;
      }
      _collider2D.size = _value.Size;
      _renderer.size = _value.Size;
    }

    private void ApplyIsAwakeStartPosition() {
      if (_value.IsAwakeStartPosition) {
        // Needs at least one point here, since First throws on an empty array.
        transform.localPosition = _value.Vectors.First();
      }
    }

    private void ApplyLiftAnimation() {
      // The line closes only in Loop mode with three or more points whose last two differ; for
      // points A, B, C it draws C back to A.
      _liftLine.LineLoop = _value.Animation == LiftAnimation.Loop
                           && 3 <= _value.Vectors.Length
                           && !_value.Vectors.Last().Equals(_value.Vectors[_value.Vectors.Length - 2]);
      _liftMoveRigidbody2d.Animation = _value.Animation;
    }

    public void ApplyJson(string json) {
      JsonUtility.FromJsonOverwrite(json, _value);
      ApplySettings();
    }

    [Serializable]
    public class LiftValue {
      [Tooltip("JSON返却時にPingPongから代入されます")]
      public Vector2[] Vectors;
      public bool IsAwakeStartPosition = true;
      public float SpeedPerSecond = 1;
      public Vector2 Size;
      public LiftAnimation Animation = LiftAnimation.PingPong;
    }
  }
}
