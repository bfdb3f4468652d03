/*
 * Write-only bridge to the LineRenderer: copies each path point into it with z set to 0, and sets
 * whether the line closes into a loop.
 */
using UnityEngine;

namespace _DrawDotGame.Scripts.Gameplay.Obstacle {
  [RequireComponent(typeof(LineRenderer))]
  public class LiftLine : MonoBehaviour {
    [SerializeField]
    private LineRenderer _lineRenderer;
    public Vector2[] LinePosition {
      set {
        _lineRenderer.positionCount = value.Length;
        for (var i = 0; i < value.Length; i++) {
          _lineRenderer.SetPosition(i, value[i]);
        }
      }
    }

    public bool LineLoop {
      set {
        _lineRenderer.loop = value;
      }
    }
  }
}
