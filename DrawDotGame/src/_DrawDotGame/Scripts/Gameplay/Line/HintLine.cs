/*
 * Displays the hint path. Every frame it reapplies the line's color with _alpha as its
 * transparency, and HintLineLength sums the distances between its rendered points.
 */
using System;
using UnityEngine;
using UniRx;
using UniRx.Triggers;

namespace _DrawDotGame.Scripts.Gameplay.Line
{
    public class HintLine : BaseLine
    {
        protected override void Start()
        {
            base.Start();

            // Reapplying every frame means runtime changes to _color or _alpha show at once and
            // override the opaque color set by ApplySettings.
            this.UpdateAsObservable().Subscribe(_ =>
            {
                var hintColor = _color;
                hintColor.a = _alpha;
                _lineRenderer.startColor = hintColor;
                _lineRenderer.endColor = hintColor;
            });
        }

        /// <summary>
        /// Each LinePositions access copies the renderer's points again. Points (0,0,0), (0,2,0),
        /// (2,2,0) give 4, and fewer than two points give 0.
        /// </summary>
        public float HintLineLength()
        {
            var length = 0f;
            for (var i = 1; i < LinePositions.Count; i++)
            {
                var prev = LinePositions[i - 1];
                var cur = LinePositions[i];
                length += Vector3.Distance(prev, cur);
            }

            return length;
        }
    }
}
