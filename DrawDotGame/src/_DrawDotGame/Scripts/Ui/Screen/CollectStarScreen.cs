using System;
using AlriLin.URP.Screen;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace _DrawDotGame.Scripts.Ui.Screen
{
    public class CollectStarScreen : ScreenPresenterBase
    {
        public IObservable<Unit> OnClickSkipButtonAsObservable =>
            _btnSkip.OnClickAsObservable().SelectMany(_ => CloseAsObservable());

        public IObservable<Unit> OnClickCollectButtonAsObservable =>
            _btnCollect.OnClickAsObservable().SelectMany(_ => CloseAsObservable());

        [SerializeField] private Button _btnSkip;
        [SerializeField] private Button _btnCollect;
    }
}
