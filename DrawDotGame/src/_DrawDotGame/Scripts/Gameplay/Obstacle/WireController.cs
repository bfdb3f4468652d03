/*
 * Blinks between the object's first two children, switching which one is active every 0.2 seconds
 * of scaled time. The counter flips between 1 and -1, so child 0 shows first.
 */
using System.Collections;
using UnityEngine;


namespace _DrawDotGame.Scripts.Gameplay.Obstacle {
  public class WireController : MonoBehaviour {
    private int counter = -1;
    private void Start() {
      StartCoroutine(Loop());
    }

    private IEnumerator Loop() {
      while (true) {
        counter = counter * -1;
        if (counter < 0) {
          transform.GetChild(0).gameObject.SetActive(false);
          transform.GetChild(1).gameObject.SetActive(true);
        }
        else {
          transform.GetChild(0).gameObject.SetActive(true);
          transform.GetChild(1).gameObject.SetActive(false);
        }
        yield return new WaitForSeconds(0.2f);
      }
    }
  }
}
