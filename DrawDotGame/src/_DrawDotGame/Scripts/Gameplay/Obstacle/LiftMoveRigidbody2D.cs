/*
 * Moves a rigidbody one step per call toward the current path point and advances the index on
 * arrival according to the mode. Single stops at the last point, Loop jumps back to index 0, and
 * PingPong walks back and forth.
 */
using UnityEngine;

namespace _DrawDotGame.Scripts.Gameplay.Obstacle {
  public class LiftMoveRigidbody2D : MonoBehaviour {
    [System.NonSerialized]
    public Vector2[] Path;
    private int _index;
    [System.NonSerialized]
    public LiftAnimation Animation;
    private bool _isPingPongReturen;
    private bool _isEndPointArraival;
    private const float Approximation = 0.5f;

    private bool IsSingle => Animation == LiftAnimation.Single;
    private bool IsPingPong => Animation == LiftAnimation.PingPong;
    private bool IsLoop => Animation == LiftAnimation.Loop;

    public void FixedMovePosition(Rigidbody2D rigidbody2D, Transform trans, float speed) {
      if (Path.Length == 0 || (IsSingle && _isEndPointArraival)) {
        return;
      }
      var v = (Vector2)trans.position;
      rigidbody2D.MovePosition(v + (TargetPoint - v).normalized * speed);
      // Arrival means being within half of one step's distance of the target point.
      if (InArea(trans, speed)) {
        if (_index + 1 == Path.Length) {
          _isEndPointArraival = true;
          if (IsSingle) {
            return;
          }
          if (IsLoop) {
            IndexClamp(0);
            return;
          }
        }
        // PingPong trace with three points: arriving at 1 targets 2 and sets the return flag,
        // arriving at 2 targets 1, and arriving at 0 clears the flag.
        var nextIndex = _isPingPongReturen ? _index - 1 : _index + 1;
        IndexClamp(nextIndex);
        if (IsLoop) {
          return;
        }
        if (_index + 1 == Path.Length) {
          _isPingPongReturen = true;
        }
        else if (_index == 0) {
          _isPingPongReturen = false;
        }
      }
    }

    private void IndexClamp(int newIndex) {
      _index = Mathf.Clamp(newIndex, 0, Path.Length - 1);
    }

    private Vector2 TargetPoint => Path[_index];

    private bool InArea(Transform trans, float moveSpeed) {
      return Mathf.Abs(Vector3.Distance(trans.position, TargetPoint)) < Approximation * moveSpeed;
    }
  }
}
