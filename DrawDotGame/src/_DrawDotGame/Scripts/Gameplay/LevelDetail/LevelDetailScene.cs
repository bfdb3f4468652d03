/*
 * Builds the level-detail screen for one pack. It loads the Header scene and, for remove-ad
 * buyers, resets the scroll view's rect. It then reads the LevelPackArgument passed by the last
 * navigation and creates one LevelDetailPack tile for each level the argument lists. Each tile is
 * filled before it is parented into the contents rect.
 */
using _DrawDotGame.Scripts.Arguments;
using _DrawDotGame.Scripts.LevelEditor;
using _DrawDotGame.Scripts.Ui;
using AlriLin.DI;
using AlriLin.Procedure.Scene;
using AlriLin.Utilities;
using UniRx;
using UnityEngine;
using SceneManager = UnityEngine.SceneManagement.SceneManager;

namespace _DrawDotGame.Scripts.Gameplay.LevelDetail
{
    public class LevelDetailScene : MonoBehaviour
    {
        // 컨텐츠 스크롤뷰
        [SerializeField] private RectTransform _rtScrollView;

        // 레벨 디테일 팩
        [SerializeField] private LevelDetailPack _prefabLevelDetailPack;

        // 레벨 디테일 컨텐츠
        [SerializeField] private RectTransform _rtLevelDetailContents;

        // 컨텐츠 시작 레벨
        private int _startLevel;

        private void Awake()
        {
            SceneUtility.SingularLoadScene(SceneInfo.SceneEnum.Header.ToString());
        }

        private void Start()
        {
            // Zero anchored position and size delta make the scroll view span its anchor area
            // exactly.
            if (StoreUI.IsPurchasedRemoveAd)
            {
                _rtScrollView.anchoredPosition = Vector2.zero;
                _rtScrollView.sizeDelta = Vector2.zero;
            }

            var sceneFlow = this.GetManager<SceneFlow>();
            var argument = sceneFlow.NavigationService.LatestArgument as LevelPackArgument;
            // Without a LevelPackArgument from the last navigation, the screen stays empty.
            if (argument == null)
                return;

            argument.GetPackInLevels().ToObservable().Subscribe(level =>
            {
                var pack = Instantiate(_prefabLevelDetailPack, Vector3.zero, Quaternion.identity);
                pack.SetLevelDetailPackData(argument, level);
                // SetParent keeps world transform by default, which can alter the tile's scale
                // under the canvas, so the local scale is reset to one afterwards.
                pack.transform.SetParent(_rtLevelDetailContents);
                pack.transform.localScale = Vector3.one;
            });
        }
    }
}
