/*
 * A screen destroys its own object when its close observable is subscribed. On destroy it reports
 * itself to the nearest parent window, so the window can track the screens it still has.
 */
using System;
using AlriLin.URP.Window;
using UniRx;
using UnityEngine;

namespace AlriLin.URP.Screen
{
    /// <summary>
    /// A screen inside a window; closing destroys it.
    /// </summary>
    public class ScreenPresenterBase : MonoBehaviour
    {
        public IObservable<Unit> CloseAsObservable() => Observable.Defer(() =>
        {
            Destroy(gameObject);
            return Observable.ReturnUnit();
        });

        protected virtual void OnDestroy()
        {
            var window = GetComponentInParent<WindowPresenterBase>();
            if (window) window.OnScreenDestroyed(this);
        }
    }
}
