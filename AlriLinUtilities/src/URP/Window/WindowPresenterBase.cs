/*
 * Windows keep a list of the screens they open from Resources; each screen reports its destruction
 * back, and removing the last one raises OnScreenAllDestroyed. Opening a window runs the receivers
 * registered on OnOpen.Before, in order. ModalWindow adds the input guard's overlay, shown on open
 * and hidden once the close observable emits. It reaches the guard through the container, which
 * creates a guard if none is alive.
 */
using System;
using System.Collections.Generic;
using AlriLin.DI;
using AlriLin.URP.Screen;
using AlriLin.Utilities;
using UniRx;
using UnityEngine;

namespace AlriLin.URP.Window
{
    /// <summary>
    /// A window that holds screens; when its last screen is destroyed, OnScreenAllDestroyed is raised.
    /// </summary>
    public class WindowPresenterBase : MonoBehaviour
    {
        private readonly List<ScreenPresenterBase> _screens = new List<ScreenPresenterBase>();

        public WindowEvent WindowEvent { get; } = new WindowEvent();

        protected virtual void Awake()
        {
        }

        /// <summary>
        /// Only returns the receivers' run; nothing happens until it is subscribed, which
        /// ScenePresenter.OpenWindow does.
        /// </summary>
        internal virtual IObservable<Unit> OpenAsObservable() => WindowEvent.WindowTrigger.OnOpen.Before.Run(this);

        public IObservable<ScreenPresenterBase> OpenScreenAsObservable(string path) => Observable.Defer(() =>
        {
            var screen = Instantiate(Resources.Load<ScreenPresenterBase>(path), transform);
            _screens.Add(screen);
            return Observable.Return(screen);
        });

        public virtual IObservable<Unit> CloseAsObservable() => Observable.Defer(() =>
        {
            Destroy(gameObject);
            return Observable.ReturnUnit();
        });

        internal void OnScreenDestroyed(ScreenPresenterBase screen)
        {
            // Remove returning false means a screen this window did not open, which must not raise
            // the signal; the signal fires only when the count drops to zero.
            if (_screens.Remove(screen) && _screens.Count == 0) WindowEvent.WindowTrigger.OnScreenAllDestroyed.Raise();
        }
    }

    /// <summary>
    /// A window that shows the input guard's overlay while it is open.
    /// </summary>
    public class ModalWindow : WindowPresenterBase
    {
        private GameObject Overlay => this.GetManager<InputGuard.InputGuard>().OverlayGuard.OverlayCanvas;

        internal override IObservable<Unit> OpenAsObservable()
        {
            Overlay.SetActive(true);
            return base.OpenAsObservable();
        }

        /// <summary>
        /// Do runs after Destroy has been called, because the base's Defer destroys the window
        /// before it emits.
        /// </summary>
        public override IObservable<Unit> CloseAsObservable() => base.CloseAsObservable().Do(_ => Overlay.SetActive(false));
    }

    public class WindowEvent
    {
        public WindowTrigger WindowTrigger { get; } = new WindowTrigger();
    }

    public class WindowTrigger
    {
        public WindowStage OnOpen { get; } = new WindowStage();
        public WindowSignal OnScreenAllDestroyed { get; } = new WindowSignal();
    }

    public class WindowStage
    {
        public ReceiverSequence<WindowPresenterBase> Before { get; } = new ReceiverSequence<WindowPresenterBase>();
    }

    public class WindowSignal
    {
        private readonly Subject<Unit> _subject = new Subject<Unit>();

        public IObservable<Unit> ReceiveAsObservable() => _subject;

        internal void Raise() => _subject.OnNext(Unit.Default);
    }
}
