/*
 * Shows one level pack on the pack-selection screen. LevelPackScene assigns the pack's argument to
 * the LevelPackArgument property. The subscription set up in Start renders it: the level range,
 * the stars earned out of the maximum, the lock state and the screenshot of the pack's first
 * level. Clicking opens the LevelDetail scene with the current argument.
 */
using _DrawDotGame.Scripts.Arguments;
using _DrawDotGame.Scripts.LevelEditor;
using _DrawDotGame.Scripts.Manager;
using _DrawDotGame.Scripts.Services;
using AlriLin.DI;
using AlriLin.Procedure.Scene;
using System.Linq;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace _DrawDotGame.Scripts.Gameplay.LevelPack
{
    public class LevelPack : MonoBehaviour
    {
        // 컨텐츠 버튼
        [SerializeField] private Button _btnContents;

        // 배경 이미지
        [SerializeField] private Image _imgMain;

        // 잠금 여부 아이콘
        [SerializeField] private Image _imgLock;

        // 컨텐츠 상세 텍스트
        [SerializeField] private Text _txtDetail;

        // 획득 별 텍스트
        [SerializeField] private Text _txtStars;

        // 패킷 정보
        public ReactiveProperty<LevelPackArgument> LevelPackArgument { get; } =
            new ReactiveProperty<LevelPackArgument>();

        private void Start()
        {
            _btnContents.OnClickAsObservable().Subscribe(_ =>
            {
                SoundManager.Instance.PlaySound(SoundManager.Instance.button);
                // The argument passed on is the value held at click time, which LevelDetailScene
                // reads back as LatestArgument.
                this.GetManager<SceneFlow>().NavigationService.Navigator.MoveNavigate.NavigateAsyncAsObservable(
                        SceneInfo.SceneEnum.LevelDetail, LevelPackArgument.Value)
                    .Subscribe();
            });

            // The handler dereferences the argument directly, so it relies on the scene having
            // assigned a value before this subscription fires.
            LevelPackArgument.Subscribe(argument =>
            {
                _txtDetail.text = $"{argument.StartLevel}-{argument.EndLevel}";
                var sumStars = argument.GetPackInLevels().Select(level => LevelManager.GetLevelStars(level)).Sum();
                // Each level can give at most three stars, so a pack of 10 levels shows "x / 30".
                _txtStars.text = $"{sumStars} / {argument.GetPackInLevels().Count * 3}";

                // Lock state is decided per pack number, and not from the individual levels.
                var isUnlocked = UnlockManager.IsUnlockedPack(argument.PackNumber);
                _imgLock.gameObject.SetActive(!isUnlocked);
                _imgMain.color = isUnlocked ? Color.white : Color.gray;
                ScreenshotManager.LoadScreenshotAsObservable(argument.StartLevel).Subscribe(s => { _imgMain.sprite = s; });
            });
        }
    }
}
