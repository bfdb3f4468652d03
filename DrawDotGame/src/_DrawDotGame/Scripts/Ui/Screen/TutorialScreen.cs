/*
 * Shows a pair of good and bad tutorial images with a close button and a toggle. The toggle saves,
 * across sessions through PlayerPrefsEx, whether tutorials should stay hidden from now on.
 */
using System;
using Game.Scripts.UnityExtentions;
using AlriLin.URP.Screen;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace _DrawDotGame.Scripts.Ui.Screen
{
    public class TutorialScreen : ScreenPresenterBase
    {
        /// <summary>
        /// Read by Screens before it opens a tutorial; only this screen's toggle writes it.
        /// </summary>
        public static bool IsNoMoreDisplay
        {
            get => PlayerPrefsEx.GetBool(NoMoreDisplayKey);
            private set => PlayerPrefsEx.SetBool(NoMoreDisplayKey, value);
        }

        public Texture GoodTexture
        {
            // Write-only; ignored when the image field is not assigned.
            set
            {
                if (_imgGood != null)
                {
                    _imgGood.texture = value;
                }
            }
        }

        public Texture BadTexture
        {
            set
            {
                if (_imgBad != null)
                {
                    _imgBad.texture = value;
                }
            }
        }

        private void Start()
        {
            _btnClose.OnClickAsObservable()
                .SelectMany(_ => CloseAsObservable())
                .Subscribe()
                .AddTo(this);

            // Every toggle change is saved at once, so switching the toggle off again turns
            // tutorials back on.
            _toggleOnOff.OnValueChangedAsObservable().Subscribe(isOn => { IsNoMoreDisplay = isOn; });
        }

        #region ConstString

        private const string NoMoreDisplayKey = "NoMoreDisplay";

        #endregion

        [SerializeField] private RawImage _imgGood;
        [SerializeField] private RawImage _imgBad;
        [SerializeField] private Button _btnClose;
        [SerializeField] private Toggle _toggleOnOff;
    }
}
