/*
 * Ground sensor for a character: IsGround turns true when a solid Obstacle- or Line-tagged
 * collider enters or stays in its trigger, and false when one leaves. CharacterController reads
 * IsGround to choose between walking push and airborne damping.
 */
using UniRx;
using UniRx.Triggers;
using UnityEngine;

namespace _DrawDotGame.Scripts.Gameplay.Character
{
    public class BottomCheck : MonoBehaviour
    {
        public BoolReactiveProperty IsGround = new BoolReactiveProperty(false);

        public BoolReactiveProperty IsConveyor = new BoolReactiveProperty(false);

        void Start()
        {
            this.OnTriggerEnter2DAsObservable()
                .Where(collider => !collider.isTrigger)
                .Where(collider => collider.tag == "Obstacle" || collider.tag == "Line")
                .Subscribe(collider => this.IsGround.SetValueAndForceNotify(true));

            // Stay re-asserts true on every physics step, so leaving one surface while still
            // touching another is corrected on the next step.
            this.OnTriggerStay2DAsObservable()
                .Where(collider => !collider.isTrigger)
                .Where(collider => collider.tag == "Obstacle" || collider.tag == "Line")
                .Subscribe(collider => this.IsGround.SetValueAndForceNotify(true));

            this.OnTriggerExit2DAsObservable()
                .Where(collider => !collider.isTrigger)
                .Where(collider => collider.tag == "Obstacle" || collider.tag == "Line")
                .Subscribe(collider => this.IsGround.SetValueAndForceNotify(false));
        }
    }
}
