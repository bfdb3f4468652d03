using System;
using UniRx;
using UniRx.Triggers;
using UnityEngine;

namespace _DrawDotGame.Scripts.Gameplay.Obstacle {
  /// <summary>
  /// Drives its PingPongRigidBody2D along the points of its settings, one step each physics frame.
  /// </summary>
  [RequireComponent(typeof(PingPongRigidBody2D), typeof(Rigidbody2D))]
  public class PingPong : MonoBehaviour, IIndividualData {
    [SerializeField]
    private Rigidbody2D _rigidbody2D;
    [SerializeField]
    private PingPongRigidBody2D _pingPongRigidBody2D;

    [Header("PingPong Settings")]
    [SerializeField]
    private PingPongValue _value = new PingPongValue();

    public string JsonData => JsonUtility.ToJson(_value);

    private void Start() {
      _pingPongRigidBody2D.Path = _value.Vectors;
      _pingPongRigidBody2D.CanPingPong.Value = _value.CanPingPong;
      this.FixedUpdateAsObservable()
      .Subscribe(_ => {
        _pingPongRigidBody2D.FixedMovePosition(_rigidbody2D, transform, _value.SpeedPerSecond * Time.deltaTime);
      })
      .AddTo(this);
    }

    public void ApplyJson(string json) {
      JsonUtility.FromJsonOverwrite(json, _value);
    }

    [Serializable]
    public class PingPongValue {
      public Vector3[] Vectors = new Vector3[0];
      public float SpeedPerSecond = 1;
      public bool CanPingPong = true;
    }
  }
}
