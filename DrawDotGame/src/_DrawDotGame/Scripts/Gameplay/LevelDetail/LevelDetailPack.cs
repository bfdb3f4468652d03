/*
 * Drives one level tile in the level-detail grid. SetLevelDetailPackData is called right after
 * instantiation and fills in the tile's state: the lock from UnlockManager, the stars, the
 * screenshot and the collected-coin fraction. The click handler set up in Start uses the stored
 * level number and lock flag. It starts the Game scene only for unlocked levels, and it records
 * the level in GameManager.LastSelectedLevel first.
 */
using _DrawDotGame.Scripts.Arguments;
using _DrawDotGame.Scripts.LevelEditor;
using _DrawDotGame.Scripts.Manager;
using _DrawDotGame.Scripts.Saving;
using _DrawDotGame.Scripts.Services;
using _DrawDotGame.Scripts.Ui;
using AlriLin.DI;
using AlriLin.Procedure.Scene;
using AlriLin.Semantic;
using System.Linq;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace _DrawDotGame.Scripts.Gameplay.LevelDetail
{
    public class LevelDetailPack : MonoBehaviour
    {
        [SerializeField] private Text _txtLevel;
        [SerializeField] private Image _imgLevel;
        [SerializeField] private Image _imgLock;
        [SerializeField] private Button _btnContents;

        [SerializeField] private TripleStars _tripleStars;
        [SerializeField] private CoinMaker _coinMaker;

        /// <summary>
        /// Both are filled by SetLevelDetailPackData and read later by the click handler, so they
        /// hold whatever that call last set.
        /// </summary>
        private int _levelNumber;
        private bool _isUnLocked;

        private void Start()
        {
            _btnContents.OnClickAsObservable()
                .Where(_ => _isUnLocked)
                .Subscribe(_ =>
                {
                    // Set before navigating, so the game scene and the Home level button (which
                    // turns it into a pack number) see this level.
                    GameManager.LastSelectedLevel = _levelNumber;
                    SoundManager.Instance.PlaySound(SoundManager.Instance.button);
                    this.GetManager<SceneFlow>().NavigationService.Navigator.MoveNavigate.NavigateAsyncAsObservable(
                            SceneInfo.SceneEnum.Game,
                            $"Select Level: {GameManager.LastSelectedLevel}")
                        .Subscribe();
                });
        }

        /// <summary>
        /// LevelDetail scene에서 사용되는 레벨 하나의 데이터 설정
        /// </summary>
        public void SetLevelDetailPackData(LevelPackArgument argument, int level)
        {
            _levelNumber = level;
            _isUnLocked = UnlockManager.IsUnlockedLevel(argument, _levelNumber);
            // The "#,#" format adds group separators, so 1234 shows as "1,234".
            _txtLevel.text = _levelNumber.ToString("#,#");
            var stars = LevelManager.GetLevelStars(_levelNumber);
            // Force-notifying refreshes the star display even when the star count matches the
            // property's current value.
            _tripleStars.StarsProperty.SetValueAndForceNotify(stars);
            _imgLevel.color = _isUnLocked ? Color.white : Color.gray;
            _imgLock.gameObject.SetActive(_isUnLocked == false);
            // The screenshot arrives asynchronously, so the sprite may be swapped in after the
            // tile is already visible.
            ScreenshotManager.LoadScreenshotAsObservable(_levelNumber).Subscribe(s => { _imgLevel.sprite = s; });
            // Levels are 1-based while StageCoinDatas is 0-based: level 1 reads entry 0.
            var totalKeys = LevelManager.StageCoinDatas[level - 1].CoinKeys.Count;
            // A key counts as collected when the user database's stage coin record reports it as
            // got.
            var getKeys = LevelManager.StageCoinDatas[level - 1].CoinKeys
                .FindAll(key => Database<UserDatabase>.Instance.StageCoinRecord.IsGot(key)).Count;
            // This is the fraction of the level's coin keys collected, so 2 of 4 gives 0.5; a
            // level with no keys shows none.
            _coinMaker.CoinGettedPropterty.SetValueAndForceNotify(totalKeys == 0 ? 0f : (float)getKeys / totalKeys);
        }
    }

}
