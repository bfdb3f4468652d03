/*
 * Conveyor belt obstacle that resizes its sprite, mask, arrow strip and collider together. Each
 * frame it widens the arrow strip at a rate tied to the rotate speed, so the arrow pattern cycles.
 * It pushes touching rigidbodies toward a target horizontal speed. It also tells any BottomCheck
 * entering or leaving its trigger whether it is on a conveyor.
 */
using _DrawDotGame.Scripts.Gameplay.Character;
using UniRx;
using UniRx.Triggers;
using UnityEngine;

namespace _DrawDotGame.Scripts.Gameplay.Obstacle {
  public class ConveyorController : MonoBehaviour {
    [SerializeField]
    private SpriteRenderer _conveyorRenderer;
    [SerializeField]
    private BoxCollider2D _conveyorCollider;

    [SerializeField]
    private SpriteMask _arrowMask;
    [SerializeField]
    private SpriteRenderer _arrowRenderer;

    [Header("Conveyor Settings")]
    [SerializeField]
    private float _rotateSpeed = 500;
    private readonly Vector2 StartSize = new Vector2(4.8f, 0.8f);
    private readonly Vector2 CheckSize = new Vector2(54.8f, 0.8f);

    public float RotateSpeed {
      get {
        return _rotateSpeed;
      }

      set {
        _rotateSpeed = value;
      }
    }

    [SerializeField]
    private RotateDirection _rotateDirection = RotateDirection.Left;
    public RotateDirection RotateDirection {
      get {
        return _rotateDirection;
      }

      set {
        _rotateDirection = value;
        if (_rotateDirection == RotateDirection.Right) {
          if (_arrowRenderer != null) {
            _arrowRenderer.flipX = true;
          }
        }
        else {
          if (_arrowRenderer != null) {
            _arrowRenderer.flipX = false;
          }
        }
      }
    }

    [SerializeField]
    private Vector2 _size = new Vector2(5, 1);
    public Vector2 Size {
      get {
        return _size;
      }
      // Each side is held at 0.8 or more. The arrow strip is 0.2 narrower with a fixed 0.87
      // height, and the mask is scaled to 98% so the arrows stay inside the belt.
      set {
        _size = value;
        if (_size.x < 0.8f) {
          _size.x = 0.8f;
        }
        if (_size.y < 0.8f) {
          _size.y = 0.8f;
        }
        _conveyorRenderer.size = _size;
        _arrowMask.transform.localScale = _size * 0.98f;
        _arrowRenderer.size = new Vector2(_size.x - 0.2f, 0.87f);
        _conveyorCollider.size = _size;
      }
    }

    private void Start() {
      _arrowRenderer.size = StartSize;
      this.UpdateAsObservable()
      .Subscribe(_ => {
        var size = _arrowRenderer.size;
        // At speed 500 and 60 fps the width grows by about 0.083 per frame. Once it passes 54.8 it
        // snaps back to the 4.8 start width.
        size.x += _rotateSpeed * Time.deltaTime / 100f;
        _arrowRenderer.size = CheckSize.x < size.x ? StartSize : size;
      })
      .AddTo(this);

      this.OnCollisionStay2DAsObservable()
      .Subscribe(col => {
        var speedX = col.rigidbody.velocity.x;
        var targetSpeed = _rotateSpeed / 50f;
        var direction = _rotateDirection == RotateDirection.Right
          ? Vector2.right
          : Vector2.left;
        // The force is the mass times the gap between the target speed and the current speed along
        // the belt direction. With speed 500 the target is 10, so a body moving left at 4 on a
        // left belt gets a leftward push of 6 times its mass. A body already faster than the
        // target is pushed back.
        col.rigidbody.AddForce(direction * (targetSpeed - speedX * direction.x) * col.rigidbody.mass);
      });

      this.OnTriggerEnter2DAsObservable()
      .Subscribe(col => {
        var c = col.GetComponent<BottomCheck>();
        if (c == null) {
          return;
        }
        // Force-notify so subscribers hear every entry, even when the value is already true.
        c.IsConveyor.SetValueAndForceNotify(true);
      });

      this.OnTriggerExit2DAsObservable()
      .Subscribe(col => {
        var c = col.GetComponent<BottomCheck>();
        if (c == null) {
          return;
        }
        c.IsConveyor.SetValueAndForceNotify(false);
      });
    }
  }
}
