/*
 * Builds a line from points as the player draws and turns it into a physics object. Each new
 * CurrentDrawPoint is appended to _linePositions, which is the single source for the renderer and
 * the colliders. From the second point on, each new point adds a disabled BoxCollider2D for the
 * new segment and redraws the line. Provide then makes the rigidbody dynamic, enables the segment
 * colliders and moves the start and end colliders onto the first and last points.
 * ApplyBoxColliders builds colliders for a whole list set through DrawPositions.
 */
using System;
using System.Linq;
using UnityEngine;
using UniRx;
using System.Collections.Generic;

namespace _DrawDotGame.Scripts.Gameplay.Line
{
    public class DrawLine : BaseLine
    {
        /// <summary>
        /// 그려지는 라인의 경우 BoxCollider2D 컴포넌트를 사용하여
        /// 생성된 라인의 경로를 따라 BoxCollider2D 컴포넌트를 생성합니다
        /// </summary>
        [Header("DrawLine")] [SerializeField] private Rigidbody2D _rigidbody2D;
        [SerializeField] private Transform _boxColliderContainer;
        [SerializeField] private Collider2D _startCollider;
        [SerializeField] private Collider2D _endCollider;

        /// <summary>
        /// Besides showing in the inspector, this list is the data behind DrawPositions, LineLength
        /// and every collider.
        /// </summary>
        [SerializeField] private List<Vector2> _linePositions; // inspector 표시용

        private readonly List<BoxCollider2D> _boxColliders = new List<BoxCollider2D>();
        /// <summary>
        /// Negative infinity marks "no point drawn yet", so any real first point differs from it
        /// and is accepted.
        /// </summary>
        private Vector2 _currentDrawPoint = Vector2.negativeInfinity;

        /// <summary>
        /// true 일 경우 _currentDrawPoint == Vector2.negativeInfinity
        /// </summary>
        public bool IsCurrentDrawPointInfinity => float.IsInfinity(_currentDrawPoint.x) || float.IsInfinity(_currentDrawPoint.y);


        /// <summary>
        /// Line의 길이를 반환합니다
        /// </summary>
        public float LineLength
        {
            get
            {
                float length = 0;
                // Sums consecutive segment lengths: points (0,0), (3,4), (3,6) give 5 + 2 = 7.
                // Fewer than two points give 0.
                for (int i = 0; i < DrawPositions.Count - 1; i++)
                {
                    length += Vector3.Distance(DrawPositions[i], DrawPositions[i + 1]);
                }
                return length;
            }
        }

        public Vector2 CurrentDrawPoint
        {
            get => _currentDrawPoint;
            set
            {
                // A repeated point is ignored, so holding still adds no zero-length segment or
                // collider.
                if (_currentDrawPoint.Equals(value)) return;

                _currentDrawPoint = value;

                _linePositions.Add(_currentDrawPoint);

                // A segment needs a previous point, so the first point is only stored and gets no
                // collider or redraw.
                if (2 <= _linePositions.Count)
                {
                    AddCollider(_linePositions[_linePositions.Count - 2], _currentDrawPoint);
                    ApplyLinePositions();
                }
            }
        }

        public List<Vector2> DrawPositions
        {
            get => _linePositions;
            // Replacing the list redraws the line but builds no colliders; ApplyBoxColliders does
            // that for a preset path.
            set
            {
                _linePositions = value;
                ApplyLinePositions();
            }
        }

        /// <summary>
        /// Points are lifted to z = 0 for the LineRenderer.
        /// </summary>
        public List<Vector3> DrawPositionsVec3 => _linePositions.ConvertAll<Vector3>(vec2 =>
            new Vector3(vec2.x, vec2.y, 0));

        protected override void Awake()
        {
            base.Awake();

            if (_rigidbody2D == null)
            {
                _rigidbody2D = GetComponent<Rigidbody2D>();
            }
        }

        protected override void ApplySettings()
        {
            base.ApplySettings();

            // Redraws from _linePositions at Start, so positions set in the inspector or before
            // Start appear.
            ApplyLinePositions();
        }

        public void ApplyLinePositions()
        {
            _lineRenderer.positionCount = _linePositions.Count;
            _lineRenderer.SetPositions(DrawPositionsVec3.ToArray());
        }

        /// <summary>
        /// Adds one collider for every consecutive pair of points. Then it enables every collider
        /// in _boxColliders and puts the end colliders on the path's ends; with fewer than two
        /// points it does nothing.
        /// </summary>
        public void ApplyBoxColliders()
        {
            if (2 <= _linePositions.Count)
            {
                for (int i = 0; i < _linePositions.Count - 1; i++)
                {
                    var point1 = _linePositions[i];
                    var point2 = _linePositions[i + 1];
                    AddCollider(point1, point2);
                }

                _boxColliders.ToObservable().Subscribe(box => { box.enabled = true; });

                _startCollider.transform.position = _linePositions.First();
                _endCollider.transform.position = _linePositions.Last();
            }
        }

        /// <summary>
        /// Places a box at the segment's midpoint, with its x axis along the segment, length equal
        /// to the segment and thickness equal to the renderer's average width. (0,0) to (4,0) gives
        /// a box at (2,0) sized 4 by width.
        /// </summary>
        private void AddCollider(Vector2 point1, Vector2 point2)
        {
            var newCollider = new GameObject("Collider");
            newCollider.tag = "Line";
            newCollider.transform.position = (point1 + point2) / 2;
            newCollider.transform.right = (point2 - point1).normalized;
            // Reparenting keeps the world position and rotation just set, since SetParent keeps
            // world transform by default.
            newCollider.transform.SetParent(_boxColliderContainer);

            var bc = newCollider.AddComponent<BoxCollider2D>();
            var width = (_lineRenderer.startWidth + _lineRenderer.endWidth) / 2;
            bc.size = new Vector3((point2 - point1).magnitude, width, width);
            // Colliders start disabled and are switched on only by Provide or ApplyBoxColliders.
            bc.enabled = false;
            _boxColliders.Add(bc);
        }

        /// <summary>
        /// 라인을 게임에 사용할 준비를 하고 그에 맞는 상태로 만듭니다.
        /// </summary>
        public void Provide()
        {
            // Dynamic lets physics move the finished line.
            _rigidbody2D.bodyType = RigidbodyType2D.Dynamic;
            _boxColliders.ToObservable().Subscribe(box => { box.enabled = true; });
            // First and Last throw on an empty list, so Provide needs at least one drawn point.
            _startCollider.transform.position = _linePositions.First();
            _endCollider.transform.position = _linePositions.Last();
            _startCollider.enabled = true;
            _endCollider.enabled = true;
        }
    }
}
