/*
 * Serializable placement record for one obstacle in a level: transform values, rotation settings,
 * and a nested JSON string for type-specific data.
 */
using System;
using UnityEngine;

namespace _DrawDotGame.Scripts.Gameplay.Obstacle {
  [Serializable]
  public class ObstacleData {
    public string id;
    public Vector2 position;
    public Quaternion rotation;
    public Vector2 scale;
    public Vector2 contentsSize;
    public RotateDirection rotateDirection;
    public float rotatingSpeed;
    public string IndividualJson;
  }
}
