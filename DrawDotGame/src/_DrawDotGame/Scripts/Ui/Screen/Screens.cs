/*
 * Opens small modal screens inside a UsefulWindow tinted with the same 75%-opaque near-black
 * background: a pair of good and bad tutorial images, a free-prize prompt and a collect-star
 * prompt. Each method opens the window at once and returns an observable that emits after the
 * screen inside it has opened and been given its textures or callbacks.
 */
using System;
using _DrawDotGame.Scripts.Ui.Window;
using AlriLin.DI;
using AlriLin.URP.Ui;
using AlriLin.URP.Window;
using UniRx;
using UnityEngine;

namespace _DrawDotGame.Scripts.Ui.Screen
{
    public static class Screens
    {
        public class TutorialImageSet
        {
            public readonly Texture2D GoodTexture;
            public readonly Texture2D BadTexture;

            /// <summary>
            /// Loads both textures from Resources by index; for example, goodIndex 2 and badIndex 5
            /// load Tutorials/Good/TutorialGood_2 and Tutorials/Bad/TutorialBad_5.
            /// </summary>
            public TutorialImageSet(uint goodIndex, uint badIndex)
            {
                GoodTexture = 
                    Resources.Load<Texture2D>(string.Format("Tutorials/Good/TutorialGood_{0}", goodIndex));
                BadTexture = 
                    Resources.Load<Texture2D>(string.Format("Tutorials/Bad/TutorialBad_{0}", badIndex));
            }
        }

        public static IObservable<Unit> ShowTutorialImageSetAsObservable(TutorialImageSet imageSet)
        {
            // When the player has chosen not to see tutorials again, no window is opened and the
            // caller gets a single Unit at once.
            if (TutorialScreen.IsNoMoreDisplay)
            {
                return Observable.ReturnUnit();
            }

            var window = Container.BindToManager<AlriLin.URP.Ui.Ui>()
                .ScenePresenter.OpenWindow("Ui/Window/UsefulWindow");

            // The color is only stored on the window here; UsefulWindow applies it to the
            // input-guard overlay when it opens.
            window.GetComponent<UsefulWindow>().BackgroundColor = new Color(0.0039f, 0.0157f, 0.043f, 0.75f);

            return window.OpenScreenAsObservable("Ui/Screen/TutorialScreen")
                .Select(screen => screen.GetComponent<TutorialScreen>())
                .Do(screen =>
                {
                    screen.GoodTexture = imageSet.GoodTexture;
                    screen.BadTexture = imageSet.BadTexture;
                })
                .AsUnitObservable();
        }

        public static IObservable<Unit> ShowFreePrizeExtortionAsObservable(Action onClick)
        {
            var window = Container.BindToManager<AlriLin.URP.Ui.Ui>()
                .ScenePresenter.OpenWindow("Ui/Window/UsefulWindow");

            window.GetComponent<UsefulWindow>().BackgroundColor = new Color(0.0039f, 0.0157f, 0.043f, 0.75f);

            // onClick runs after the free-prize button has closed the screen.
            return window.OpenScreenAsObservable("Ui/Screen/FreePrizeScreen")
                .Select(screen => screen.GetComponent<FreePrizeScreen>())
                .Do(screen => screen.OnClickButtonAsObservable.Subscribe(_ => onClick.Invoke()))
                .AsUnitObservable();
        }

        public static IObservable<Unit> ShowCollectStarAsObservable(Action<bool> onClose)
        {
            var window = Container.BindToManager<AlriLin.URP.Ui.Ui>()
                .ScenePresenter.OpenWindow("Ui/Window/UsefulWindow");

            window.GetComponent<UsefulWindow>().BackgroundColor = new Color(0.0039f, 0.0157f, 0.043f, 0.75f);

            // onClose receives false for the skip button and true for the collect button.
            return window.OpenScreenAsObservable("Ui/Screen/CollectStarScreen")
                .Select(screen => screen.GetComponent<CollectStarScreen>())
                .Do(screen => screen.OnClickSkipButtonAsObservable.Subscribe(_ => onClose.Invoke(false)))
                .Do(screen => screen.OnClickCollectButtonAsObservable.Subscribe(_ => onClose.Invoke(true)))
                .AsUnitObservable();
        }
    }
}
