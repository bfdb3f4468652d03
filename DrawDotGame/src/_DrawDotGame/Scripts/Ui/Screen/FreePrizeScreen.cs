/*
 * Exposes the free-prize button as an observable: each click closes this screen, and the stream
 * emits what that close emits.
 */
using System;
using AlriLin.URP.Screen;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace _DrawDotGame.Scripts.Ui.Screen
{
    public class FreePrizeScreen : ScreenPresenterBase
    {
        public IObservable<Unit> OnClickButtonAsObservable =>
            _btnFreePrize.OnClickAsObservable().SelectMany(_ => CloseAsObservable());

        [SerializeField] private Button _btnFreePrize;
    }
}
