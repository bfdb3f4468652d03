using System;
using AlriLin.DI;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.UI;

namespace AlriLin.URP.Transition
{
    /// <summary>
    /// Fades between scenes, kept for the whole run.
    /// </summary>
    public class Transition : BaseManager
    {
        protected override void SetupLifeCycle(Scope scope)
        {
            base.SetupLifeCycle(scope);
            scope.DontDestroy();
        }

        /// <summary>The canvas prefab of that name, placed under this manager; its image does the fading.</summary>
        public Transitioner Open(string name) => new Transitioner(Instantiate(Resources.Load<GameObject>(name), transform).GetComponent<Image>());
    }

    public class Transitioner
    {
        private readonly Image _image;

        internal Transitioner(Image image)
        {
            _image = image;
            SetAlpha(0f);
        }

        /// <summary>Covers the screen over the given seconds.</summary>
        public IObservable<Unit> FadeIn(float seconds) => Fade(0f, 1f, seconds);

        /// <summary>Uncovers the screen over the given seconds.</summary>
        public IObservable<Unit> FadeOut(float seconds) => Fade(1f, 0f, seconds);

        private IObservable<Unit> Fade(float from, float to, float seconds) => Observable.Create<Unit>(observer =>
        {
            var elapsed = 0f;
            SetAlpha(from);
            return _image.UpdateAsObservable().Subscribe(_ =>
            {
                elapsed += Time.deltaTime;
                SetAlpha(Mathf.Lerp(from, to, elapsed / seconds));
                if (elapsed < seconds) return;
                observer.OnNext(Unit.Default);
                observer.OnCompleted();
            });
        });

        private void SetAlpha(float alpha)
        {
            var color = _image.color;
            color.a = alpha;
            _image.color = color;
            _image.enabled = 0f < alpha;
        }
    }
}
