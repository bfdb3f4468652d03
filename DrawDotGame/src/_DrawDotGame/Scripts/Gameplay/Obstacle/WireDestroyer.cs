/*
 * On the first collision with a Character-tagged object, destroys every WireController object in
 * the scene. It then squashes its own height to zero over half a second and destroys itself.
 */
using System.Collections;
using UnityEngine;

namespace _DrawDotGame.Scripts.Gameplay.Obstacle {
  public class WireDestroyer : MonoBehaviour {
    private bool isScaled = false;

    private void OnCollisionEnter2D(Collision2D col) {
      // isScaled keeps a second hit from restarting the shrink.
      if (col.gameObject.CompareTag("Character") && !isScaled) {
        isScaled = true;
        var wires = FindObjectsOfType<WireController>();
        foreach (var wire in wires) {
          Destroy(wire.gameObject);
        }
        StartCoroutine(ScaleDown());
      }
    }

    private IEnumerator ScaleDown() {
      Vector2 startScale = transform.localScale;
      Vector2 endScale = new Vector2(startScale.x, 0f);
      float t = 0f;

      while (t < 0.5f) {
        t += Time.deltaTime;
        float fraction = t / 0.5f;
        transform.localScale = Vector2.Lerp(startScale, endScale, fraction);
        yield return null;
      }

      Destroy(gameObject);
    }
  }
}
