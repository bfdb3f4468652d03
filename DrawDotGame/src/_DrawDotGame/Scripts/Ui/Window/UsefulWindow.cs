/*
 * Modal window whose input-guard overlay takes a color set by the caller when the window opens,
 * and which closes itself once all its screens are destroyed.
 */
using System;
using AlriLin.DI;
using AlriLin.URP.InputGuard;
using AlriLin.URP.Window;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace _DrawDotGame.Scripts.Ui.Window
{
    public class UsefulWindow : ModalWindow
    {
        public Color BackgroundColor
        {
            set => _backgroundColor = value;
        }

        /// <summary>
        /// Stays fully transparent (default Color) when no caller sets BackgroundColor.
        /// </summary>
        private Color _backgroundColor;

        protected override void Awake()
        {
            base.Awake();

            WindowEvent.WindowTrigger.OnOpen.Before
                .Recieve(ChangeInputGuardBackgoundAsObservable)
                .AddTo(this);

            WindowEvent.WindowTrigger.OnScreenAllDestroyed
                .ReceiveAsObservable()
                .Do(_ =>
                {
                    CloseAsObservable().Subscribe();
                })
                .Subscribe()
                .AddTo(this);
        }

        private IObservable<Unit> ChangeInputGuardBackgoundAsObservable(WindowPresenterBase presenterBase)
        {
            // Returns a one-shot observable that sets the overlay guard's Image color on the next
            // frame.
            return Observable
                .NextFrame()
                .Take(1)
                .ForEachAsync(_ =>
                {
                    var overlayGuard = this.GetManager<InputGuard>().OverlayGuard;
                    overlayGuard.OverlayCanvas.GetComponent<Image>().color = _backgroundColor;
                });
        }
    }
}
