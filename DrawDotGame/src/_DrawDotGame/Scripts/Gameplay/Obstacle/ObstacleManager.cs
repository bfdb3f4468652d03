/*
 * Holds an Inspector-assigned array of obstacle objects and has no behaviour of its own.
 */
using UnityEngine;

namespace _DrawDotGame.Scripts.Gameplay.Obstacle {
  public class ObstacleManager : MonoBehaviour {
    public GameObject[] obstacles;
  }
}
