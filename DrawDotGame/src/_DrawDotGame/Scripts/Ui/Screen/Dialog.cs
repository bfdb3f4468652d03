/*
 * Opens modal dialogs. Each Show opens a dialog window, opens a confirm or notice screen inside it
 * and fills that screen's text from an immutable message struct. On OK it closes the screen, then
 * the window, then runs the optional callback. The two overloads differ only in the screen prefab
 * and in whether the button label is set.
 */
using _DrawDotGame.Scripts.Ui.Window;
using AlriLin.DI;
using AlriLin.URP.DIalog;
using AlriLin.URP.Ui;
using System;
using UniRx;

namespace _DrawDotGame.Scripts.Ui.Screen
{
    public static class Dialog
    {
        /// <summary>
        /// Shows a confirm dialog whose OK button label comes from message.ButtonText; closeAction
        /// may be null, and then nothing runs after closing.
        /// </summary>
        public static void Show(ConfirmMessage message, Action closeAction = null)
        {
            var window = Container.BindToManager<AlriLin.URP.Ui.Ui>()
                .ScenePresenter.OpenWindow("Ui/Window/DialogWindow");

            window.OpenScreenAsObservable("Ui/Screen/Dialog/ConfirmScreen")
                .Subscribe(a =>
                {
                    var frame = a.GetComponent<IConfirm>();

                    frame.Title.text = message.Title;
                    frame.Body.text = message.Message;

                    frame.ButtonText.text = message.ButtonText;

                    // The click subscription is disposed with the frame's CompositeDisposable, so
                    // it does not outlive the screen.
                    frame.OkButton.OnClickAsObservable().Subscribe(_ =>
                    {
                        // Closing is chained: the window close starts only after the screen close
                        // emits, and closeAction runs only after the window close emits.
                        frame.CloseAsObservable
                            .Subscribe(___ =>
                            {
                                window.CloseAsObservable()
                                    .Subscribe(unit => { closeAction?.Invoke(); });
                            });
                    }).AddTo(frame.CompositeDisposable);
                });
        }

        public static void Show(NoticeMessage message, Action closeAction = null)
        {
            var window = Container.BindToManager<AlriLin.URP.Ui.Ui>()
                .ScenePresenter.OpenWindow("Ui/Window/DialogWindow");

            window.OpenScreenAsObservable("Ui/Screen/Dialog/NoticeScreen")
                .Subscribe(a =>
                {
                    // The notice screen is also read through IConfirm, but its button label is
                    // left as the prefab sets it.
                    var frame = a.GetComponent<IConfirm>();

                    frame.Title.text = message.Title;
                    frame.Body.text = message.Message;

                    frame.OkButton.OnClickAsObservable().Subscribe(_ =>
                    {
                        frame.CloseAsObservable
                            .Subscribe(___ =>
                            {
                                window.CloseAsObservable()
                                    .Subscribe(unit => { closeAction?.Invoke(); });
                            });
                    }).AddTo(frame.CompositeDisposable);
                });
        }

        public struct NoticeMessage
        {
            public readonly string Title;
            public readonly string Message;

            public NoticeMessage(string title, string message)
            {
                Title = title;
                Message = message;
            }
        }

        public struct ConfirmMessage
        {
            public readonly string Title;
            public readonly string Message;

            public readonly string ButtonText;

            public ConfirmMessage(string title, string message, string buttonText)
            {
                Title = title;
                Message = message;
                ButtonText = buttonText;
            }
        }
    }
}
