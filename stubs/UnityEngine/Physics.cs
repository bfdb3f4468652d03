// Stand-in for Unity's 2D physics: bodies hold their values and nothing moves or collides by itself
// (contacts are reported by the host); Raycast tests rays against the enabled BoxCollider2D boxes.
using System;
using System.Linq;

namespace UnityEngine
{
    public enum RigidbodyType2D { Dynamic, Kinematic, Static }

    public enum ForceMode2D { Force, Impulse }

    public class Rigidbody2D : Component
    {
        public Vector2 velocity { get; set; }
        public float mass { get; set; } = 1f;
        public RigidbodyType2D bodyType { get; set; }
        public bool simulated { get; set; } = true;

        public bool isKinematic
        {
            get => bodyType == RigidbodyType2D.Kinematic;
            set => bodyType = value ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic;
        }

        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
        {
            if (bodyType != RigidbodyType2D.Dynamic || !simulated) return;
            velocity += force / mass * (mode == ForceMode2D.Impulse ? 1f : Time.fixedDeltaTime);
        }

        /// <summary>
        /// The transform moves at once here; Unity applies MovePosition during the next physics
        /// update.
        /// </summary>
        public void MovePosition(Vector2 position) => transform.position = new Vector3(position.x, position.y, transform.position.z);
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger { get; set; }
        public Rigidbody2D attachedRigidbody => GetComponentInParent<Rigidbody2D>();
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;
    }

    public class Collision2D
    {
        /// <summary>Made when the host reports a contact: the other object's collider.</summary>
        public Collision2D(Collider2D collider) => this.collider = collider;

        public Collider2D collider { get; }
        public GameObject gameObject => collider.gameObject;
        public Transform transform => collider.transform;
        public Rigidbody2D rigidbody => collider.attachedRigidbody;
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        internal float Distance { get; set; }
    }

    public static class Physics2D
    {
        /// <summary>
        /// The nearest enabled box crossed by the ray, a box holding the origin included (distance 0). A ray with no
        /// direction tests the origin alone.
        /// </summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity)
        {
            var d = float.IsNaN(direction.x) || float.IsNaN(direction.y) ? Vector2.zero : direction.normalized;
            var best = new RaycastHit2D { Distance = float.PositiveInfinity };
            foreach (var box in Runtime.Find<BoxCollider2D>().Where(b => b.enabled))
            {
                var rotation = box.transform.rotation;
                Vector2 axisX = rotation * Vector3.right, axisY = rotation * Vector3.up;
                var scale = box.transform.lossyScale;
                var half = new Vector2(Math.Abs(box.size.x * scale.x) / 2f, Math.Abs(box.size.y * scale.y) / 2f);
                var relative = origin - (Vector2)box.transform.position;
                float near = 0f, far = float.IsNaN(distance) ? 0f : distance;
                foreach (var (axis, extent) in new[] { (axisX, half.x), (axisY, half.y) })
                {
                    var start = relative.x * axis.x + relative.y * axis.y;
                    var speed = d.x * axis.x + d.y * axis.y;
                    if (Math.Abs(speed) < 1e-6f)
                    {
                        if (Math.Abs(start) > extent) far = -1f;
                        continue;
                    }
                    var t1 = (-extent - start) / speed;
                    var t2 = (extent - start) / speed;
                    near = Math.Max(near, Math.Min(t1, t2));
                    far = Math.Min(far, Math.Max(t1, t2));
                }
                if (near <= far && near < best.Distance)
                {
                    best = new RaycastHit2D { collider = box, Distance = near };
                }
            }
            return best.collider == null ? default : best;
        }
    }
}
