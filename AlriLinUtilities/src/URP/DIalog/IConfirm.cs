/*
 * Defines what a confirm dialog exposes: its texts, its OK button and a close signal.
 * ConfirmScreen implements it on a screen whose serialized fields back each property, and it keeps
 * a CompositeDisposable that is released on destroy.
 */
using System;
using AlriLin.URP.Screen;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace AlriLin.URP.DIalog
{
    public interface IConfirm
    {
        Text Title { get; }
        Text Body { get; }
        Text ButtonText { get; }
        Button OkButton { get; }
        IObservable<Unit> CloseAsObservable { get; }

        /// <summary>Disposed with the screen.</summary>
        CompositeDisposable CompositeDisposable { get; }
    }

    /// <summary>
    /// The screen of the confirm and notice dialogs.
    /// </summary>
    public class ConfirmScreen : ScreenPresenterBase, IConfirm
    {
        [SerializeField] private Text _title;
        [SerializeField] private Text _body;
        [SerializeField] private Text _buttonText;
        [SerializeField] private Button _okButton;

        public Text Title => _title;
        public Text Body => _body;
        public Text ButtonText => _buttonText;
        public Button OkButton => _okButton;
        IObservable<Unit> IConfirm.CloseAsObservable => CloseAsObservable();
        public CompositeDisposable CompositeDisposable { get; } = new CompositeDisposable();

        protected override void OnDestroy()
        {
            // Disposed before the base call so the dialog's subscriptions end before the window is
            // told the screen is gone.
            CompositeDisposable.Dispose();
            base.OnDestroy();
        }
    }
}
