/*
 * Moves a rigidbody back and forth along a Vector3 path, one step per call, reversing at each end.
 * When CanPingPong is false, it stops after first reaching the last point. Any new CanPingPong
 * value resets that, including the current value delivered on subscribe.
 */
using UniRx;
using UnityEngine;

namespace _DrawDotGame.Scripts.Gameplay.Obstacle {
  public class PingPongRigidBody2D : MonoBehaviour {
    [System.NonSerialized]
    public Vector3[] Path;
    private int _index;
    public BoolReactiveProperty CanPingPong = new BoolReactiveProperty(true);
    private bool _isReachedOnce;
    private readonly float _approximation = 0.01f;
    private bool _isAddition = true;

    private void Start() {
      CanPingPong.Subscribe(b => {
        _isReachedOnce = false;
      })
      .AddTo(this);
    }

    public void FixedMovePosition(Rigidbody2D rigidbody2D, Transform trans, float speed) {
      if (Path.Length == 0 || (!CanPingPong.Value && _isReachedOnce)) {
        return;
      }
      var v = (Vector2)trans.position;
      // A step stops at the point, so it arrives within 0.01 units whatever the speed.
      rigidbody2D.MovePosition(Vector2.MoveTowards(v, TargetPoint, speed));
      // Three-point trace: reaching 0 targets 1, reaching 1 targets 2 and turns back, and reaching
      // 2 marks the end as reached and targets 1.
      if (InArea(trans)) {
        if (_index + 1 == Path.Length) {
          _isReachedOnce = true;
        }
        var nextIndex = _isAddition ? _index + 1 : _index - 1;
        IndexClamp(nextIndex);
        if (_index + 1 == Path.Length) {
          _isAddition = false;
        }
        else if (_index == 0) {
          _isAddition = true;
        }
      }
    }



    private void IndexClamp(int newIndex) {
      _index = Mathf.Clamp(newIndex, 0, Path.Length - 1);
    }

    /// <summary>
    /// Converting to Vector2 drops each point's z value.
    /// </summary>
    private Vector2 TargetPoint => Path[_index];

    private bool InArea(Transform trans) {
      return Mathf.Abs(Vector3.Distance(trans.position, TargetPoint)) < _approximation;
    }
  }
}
