/*
 * Front sensor of a character. When a solid collider tagged Obstacle or Line enters or stays in
 * its trigger, it calls the owning CharacterController's FlipWithAnimation, but only while that
 * controller can move and this sensor's object is active. CharacterController switches which
 * sensor is active, so only the one on the facing side reports.
 */
using UniRx;
using UniRx.Triggers;
using UnityEngine;

namespace _DrawDotGame.Scripts.Gameplay.Character
{
    public class FrontCheck : MonoBehaviour
    {
        [SerializeField] private CharacterController _characterController;

        private void Start()
        {
            // Each flip deactivates this sensor, so a lasting contact does not keep flipping
            // through this stream.
            this.OnTriggerStay2DAsObservable()
                .Where(_ => gameObject.activeSelf && this._characterController.CanMove == true)
                .Subscribe(collider =>
                {
                    if (collider.tag == "Obstacle" || collider.tag == "Line")
                    {
                        if (!collider.isTrigger)
                        {
                            this._characterController.FlipWithAnimation();
                        }
                    }
                });

            this.OnTriggerEnter2DAsObservable()
                .Where(_ => gameObject.activeSelf && this._characterController.CanMove == true)
                .Subscribe(collider =>
                {
                    if (collider.tag == "Obstacle" || collider.tag == "Line")
                    {
                        if (!collider.isTrigger)
                        {
                            this._characterController.FlipWithAnimation();
                        }
                    }
                });
        }
    }
}
