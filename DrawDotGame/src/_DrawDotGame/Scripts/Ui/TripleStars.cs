/*
 * Shows a star rating on a row of toggles and plays a twinkle that lights the earned stars one by
 * one, with sound and haptic feedback.
 */
using System;
using System.Collections.Generic;
using AlriLin.DI;
using TapticPlugin;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using _DrawDotGame.Scripts.Services;

namespace _DrawDotGame.Scripts.Ui
{
    public class TripleStars : MonoBehaviour
    {
        #region serialize

        [SerializeField] private List<Toggle> _starToggles;

        #endregion
        public IntReactiveProperty StarsProperty { get; } = new IntReactiveProperty(3);

        private void Start()
        {
            StarsProperty.Subscribe(stars =>
            {
                // A toggle is on when its position plus one is at most the star count; for 2 stars
                // the first two toggles are on and the rest off.
                _starToggles.ToObservable().Subscribe(toggle => toggle.isOn = (_starToggles.IndexOf(toggle) + 1 <= stars));
            });
        }

        public IObservable<Unit> PlayTwinkleAnimationAsObservable()
        {
            var twinkleAnimator = new List<Animator>();
            _starToggles.ForEach(toggle => twinkleAnimator.Add(toggle.GetComponent<Animator>()));
            // Every animator gets the Off trigger before the twinkling starts.
            twinkleAnimator.ForEach(animator => animator.SetTrigger(Off));

            // Every quarter second the running sum grows by one, giving 1, 2, 3 and so on.
            // TakeWhile ends the stream at the first index above the star count, so 3 stars
            // twinkle animators 0, 1 and 2, and 0 stars complete with no twinkle.
            return Observable.Interval(TimeSpan.FromSeconds(1.0f / 4))
                .Select(_ => 1)
                .Scan(0, (a, index) => a + index)
                .TakeWhile(index => index <= StarsProperty.Value)
                .Do(index =>
                {
                    twinkleAnimator[index - 1].SetTrigger(Twinkle);
                    if (SoundManager.Instance != null)
                    {
                        // The ping sound follows each twinkle after a quarter second, with a
                        // medium haptic impact when supported and vibration is not turned off; the
                        // timer is tied to SoundManager's lifetime.
                        Observable.Timer(TimeSpan.FromSeconds(1.0f / 4)).Subscribe(_ =>
                        {
                            SoundManager.Instance.PlaySound(SoundManager.Instance.ping);
                            if (TapticManager.IsSupport() && !SoundManager.Instance.IsVibrateOff())
                            {
                                TapticManager.Impact(ImpactFeedback.Medium);
                            }
                        }).AddTo(SoundManager.Instance);
                    }
                }).AsUnitObservable();
        }

        #region Animation consts

        private const string Off = "Off";
        private const string Twinkle = "Twinkle";

        #endregion
    }
}
