/*
 * Base component for lines drawn with a LineRenderer. It holds an ordering index, a color and an
 * alpha, and it copies the color to the renderer in Start through the virtual ApplySettings.
 * LinePositions reads and writes the renderer's points as a list. Awake finds the renderer when
 * none is assigned, and subclasses extend both Awake and ApplySettings.
 */
using UnityEngine;

namespace _DrawDotGame.Scripts.Gameplay.Line
{
    /// <summary>
    /// RequireComponent guarantees a LineRenderer on the object, so the GetComponent fallback in
    /// Awake finds one.
    /// </summary>
    [RequireComponent(typeof(LineRenderer))]
    public class BaseLine : MonoBehaviour
    {
        // 라인의 선 혹은 곡선을 그려줍니다.
        [SerializeField] protected LineRenderer _lineRenderer;

        // 라인의 인덱스 값 (hint.text 에서 적혀있는 순서의 값)
        [Header("BaseLine")] [SerializeField] protected int _index = 1;

        // 라인의 색상
        [SerializeField] protected Color _color = Color.gray;

        // 라인의 투명도
        [SerializeField] protected float _alpha = 1;

        public int Index
        {
            get { return _index; }
            set { _index = value; }
        }

        public Color Color
        {
            get { return _color; }
            set { _color = value; }
        }

        public System.Collections.Generic.List<Vector3> LinePositions
        {
            get
            {
                // Each read builds a fresh copy from the renderer, so editing the returned list
                // changes nothing until it is assigned back.
                var list = new System.Collections.Generic.List<Vector3>();
                for (int i = 0; i < _lineRenderer.positionCount; i++)
                {
                    list.Add(_lineRenderer.GetPosition(i));
                }

                return list;
            }
            set
            {
                // The count is set first so the renderer holds exactly as many points as the array
                // supplies.
                _lineRenderer.positionCount = value.Count;
                _lineRenderer.SetPositions(value.ToArray());
            }
        }

        /// <summary>
        /// LineRenderer 설정
        /// </summary>
        protected virtual void Awake()
        {
            if (_lineRenderer == null)
            {
                _lineRenderer = GetComponent<LineRenderer>();
            }
        }

        /// <summary>
        /// StartSettings.prefab 에서 설정된 옵션을 적용합니다.
        /// </summary>
        protected virtual void Start()
        {
            ApplySettings();
        }

        /// <summary>
        /// StartSettings.prefab 에서 설정된 옵션을 LineRenderer 에 적용합니다.
        /// </summary>
        protected virtual void ApplySettings()
        {
            // Start and end get the same color, so the line is one flat color; alpha is left as
            // set in _color.
            _lineRenderer.startColor = _color;
            _lineRenderer.endColor = _color;
        }
    }
}
