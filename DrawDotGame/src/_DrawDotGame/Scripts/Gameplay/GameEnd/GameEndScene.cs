using _DrawDotGame.Scripts.Arguments;
using _DrawDotGame.Scripts.Saving;
using _DrawDotGame.Scripts.Services;
using _DrawDotGame.Scripts.Ui;
using AlriLin.DI;
using AlriLin.Procedure.Scene;
using AlriLin.Semantic;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace _DrawDotGame.Scripts.Gameplay.GameEnd
{
    /// <summary>
    /// Shows the result GameManager hands on, credits the level's pending coins and offers the next level or home.
    /// </summary>
    public class GameEndScene : MonoBehaviour
    {
        [SerializeField] private Text _txtLevel;
        [SerializeField] private TripleStars _tripleStars;
        [SerializeField] private Button _btnNext;
        [SerializeField] private Button _btnHome;

        private void Start()
        {
            var argument = this.GetManager<SceneFlow>().NavigationService.LatestArgument as GameResultArgument;
            // With no result argument there is nothing to show.
            if (argument == null)
                return;

            _txtLevel.text = $"Level {argument.PlayLevel}";
            _tripleStars.StarsProperty.SetValueAndForceNotify(argument.ResultStars);
            _tripleStars.PlayTwinkleAnimationAsObservable().Subscribe().AddTo(this);

            // The coins picked up in the level were kept pending until now; they are credited once, then cleared.
            var database = Database<UserDatabase>.Instance;
            var pendingCoins = database.StageCoinRecord.PreGetCoinCountProperty.Value;
            if (0 < pendingCoins)
            {
                database.CoinRecord.UpdateCoinCountAsObservable(pendingCoins).Subscribe();
                database.StageCoinRecord.ResetPreGetCoin();
            }

            // Win has already preselected the next level, so Game plays it.
            _btnNext.OnClickAsObservable().Subscribe(_ => Navigate(SceneInfo.SceneEnum.Game)).AddTo(this);
            _btnHome.OnClickAsObservable().Subscribe(_ => Navigate(SceneInfo.SceneEnum.Home)).AddTo(this);
        }

        private void Navigate(SceneInfo.SceneEnum scene)
        {
            SoundManager.Instance.PlaySound(SoundManager.Instance.button);
            this.GetManager<SceneFlow>().NavigationService.Navigator.MoveNavigate.NavigateAsyncAsObservable(scene,
                    $"GameEnd → {scene}")
                .Subscribe();
        }
    }
}
