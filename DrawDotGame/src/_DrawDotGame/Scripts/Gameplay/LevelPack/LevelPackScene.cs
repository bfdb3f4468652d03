/*
 * Builds the pack-selection screen. It loads the Header scene, fixes up the scroll view for
 * remove-ad buyers and creates one LevelPack per group of LEVELS_PER_PACK levels, giving each one
 * its LevelPackArgument. When the last navigation carried a LevelPackArgument, as the Home level
 * button does, it scrolls one frame later so that pack's row is at the top.
 */
using _DrawDotGame.Scripts.Arguments;
using _DrawDotGame.Scripts.LevelEditor;
using _DrawDotGame.Scripts.Manager;
using _DrawDotGame.Scripts.Ui;
using AlriLin.DI;
using AlriLin.Procedure.Scene;
using AlriLin.Utilities;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace _DrawDotGame.Scripts.Gameplay.LevelPack
{
    public class LevelPackScene : MonoBehaviour
    {
        // 컨텐츠 스크롤뷰 rect transform
        [SerializeField] private RectTransform _rtScrollView;

        // 스테이지 설정 컨텐츠들의 prefab
        [SerializeField] private LevelPack _levelPackPrefab;

        // prefab이 붙여질 contents object
        [SerializeField] private GameObject _levelPackContent;

        // contents rect transform
        private RectTransform _rtContents;

        // grid layout
        private GridLayoutGroup _gridLayoutGroup;

        void Awake()
        {
            SceneUtility.SingularLoadScene(SceneInfo.SceneEnum.Header.ToString());
            // Both are cached once in Awake for the scroll computation in Start.
            _rtContents = _levelPackContent.GetComponent<RectTransform>();
            _gridLayoutGroup = _levelPackContent.GetComponent<GridLayoutGroup>();
        }

        private void Start()
        {
            if (StoreUI.IsPurchasedRemoveAd)
            {
                _rtScrollView.anchoredPosition = Vector2.zero;
                _rtScrollView.sizeDelta = Vector2.zero;
            }

            // The count rounds up so a partial last pack still appears: with 10 levels per pack,
            // 95 levels give 9.5, which becomes 10 packs.
            var total = Mathf.CeilToInt(LevelManager.TotalLevelCountFromResource / (float)UnlockManager.LEVELS_PER_PACK);
            for (var i = 1; i <= total; i++)
            {
                var levelPackIns = Instantiate(_levelPackPrefab, _levelPackContent.transform.position,
                    Quaternion.identity);
                // Built from the 1-based pack number, the pack count and the level total.
                var argument = new LevelPackArgument(i, total, LevelManager.TotalLevelCountFromResource);
                // Force-notifying pushes the argument even if it equals the property's current
                // value, so the pack renders it once its Start subscribes.
                levelPackIns.LevelPackArgument.SetValueAndForceNotify(argument);
                // Reparenting keeps the world scale by default, so the local scale is reset to one
                // afterwards.
                levelPackIns.transform.SetParent(_rtContents);
                levelPackIns.transform.localScale = Vector3.one;
            }

            var sceneFlow = this.GetManager<SceneFlow>();
            var latestArgument = sceneFlow.NavigationService.LatestArgument as LevelPackArgument;
            if (latestArgument == null)
                return;

            // Waiting one frame lets the grid lay out the newly parented packs before the contents
            // are moved.
            Observable.NextFrame().Subscribe(_ =>
            {
                // Each pack is treated as one grid row: with a cell height of 300, a spacing of 20
                // and pack 3, the contents shift up by 640.
                var posY = (_gridLayoutGroup.cellSize.y + _gridLayoutGroup.spacing.y) * (latestArgument.PackNumber - 1);
                _rtContents.anchoredPosition = Vector2.up * posY;
            });
        }
    }

}
