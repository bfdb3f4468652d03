/*
 * Inspector-set integer id and dead-obstacle flag attached to an obstacle object.
 */
using UnityEngine;

namespace _DrawDotGame.Scripts.Gameplay.Obstacle {
  public class ObstacleId : MonoBehaviour {
    [Header("Do not modify these value")]
    public int id;
    public bool isDeadObstacle;
  }
}
