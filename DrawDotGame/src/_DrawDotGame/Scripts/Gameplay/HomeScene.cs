/*
 * Sets up the home screen. It fits the camera to the screen's aspect, initializes the characters
 * and loads the Header scene additively. Once Firebase reports it is initialized, it pushes
 * remote-config defaults, fetches remote values, and applies them to the ad distributor and the
 * tutorial settings. Unless remove-ad was bought, it then resets the banner. The remove-ad and
 * shop controls stay hidden until the purchase manager's local access emits. The three buttons
 * navigate to the Store, the Game and the LevelPack scenes.
 */
using System.Linq;
using _DrawDotGame.Scripts.LevelEditor;
using _DrawDotGame.Scripts.Manager;
using _DrawDotGame.Scripts.Services;
using _DrawDotGame.Scripts.Ui;
using Firebase.RemoteConfig;
using Game.Scripts.Ads;
using Game.Scripts.Firebase;
using AlriLin.DI;
using AlriLin.Procedure.Scene;
using AlriLin.Utilities;
using JALRERA.Manager.Analytics;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using AlriLinExternal.Purchase;

namespace _DrawDotGame.Scripts.Gameplay
{
    public class HomeScene : MonoBehaviour
    {
        [Header("Home")] [SerializeField]
        private GameObject _homeContentsObject;

        [SerializeField] private Button _btnStart;
        [SerializeField] private Button _btnLevel;
        [SerializeField] private Button _btnShop;
        [SerializeField] private Services.RemoveAd _removeAd;
        
        /// <summary>
        /// Static, so it outlives scene reloads: background music is started only on the first Home
        /// entry in each run of the app.
        /// </summary>
        private static bool _firstStart = true;

        private void Awake()
        {
            // Scales the orthographic size by the reference ratio divided by the actual aspect. At
            // the reference aspect nothing changes; a screen half as wide per unit of height gives
            // proportion 0.5, which doubles the size.
            var currentAspectRatio = (float)Screen.width / Screen.height;
            var proportion = currentAspectRatio / 0.5622189f;
            Camera.main.orthographicSize *= 1 / proportion;

            // Both stay hidden until the purchase access subscription below turns them on.
            _removeAd.gameObject.SetActive(false);
            _btnShop.gameObject.SetActive(false);
        }

        private void Start()
        {
            var firebaseManager = this.GetManager<FirebaseManager>();
            firebaseManager.InitializAsObservable.Subscribe(isInitialized =>
            {
                // The initialization stream may report false; in that case no remote config is set
                // up or fetched.
                if (!isInitialized)
                    return;

                var adManager = this.GetManager<AdManager>();
                var dict = adManager.Distributor.Dict;
                var tutorialSettings = LevelManager.TutorialSettings;
                // The tutorial settings are stored as JSON under the same key that is read back
                // after the fetch, so the local values act as the default when no remote value
                // exists.
                dict.Add("is_tutorial_imageset_enable", JsonUtility.ToJson(tutorialSettings));
                firebaseManager.SetRemoteConfigDefault(dict);
                // SubscribeOnMainThread keeps the Unity and JsonUtility calls below on the main
                // thread.
                firebaseManager.FetchAsObservable().SubscribeOnMainThread().Subscribe(_ =>
                {
                    var proportionKey = adManager.Distributor.ProportionKey;
                    var value = FirebaseRemoteConfig.GetValue(proportionKey).StringValue;
                    // The distribution config JSON is read from the remote value named by the
                    // distributor's ProportionKey.
                    var distributionConfig = JsonUtility.FromJson<DistributionConfig>(value);
                    adManager.Distributor.DistributionConfig = distributionConfig;

                    var settingsJson = FirebaseRemoteConfig.GetValue("is_tutorial_imageset_enable").StringValue;
                    var settings = JsonUtility.FromJson<TutorialImageSetSettings>(settingsJson);
                    LevelManager.TutorialSettings = settings;

                    // Players who bought remove-ad get no banner call at all.
                    if (StoreUI.IsPurchasedRemoveAd)
                    {
                        return;
                    }

                    // Concat runs the calls in order: the banner call with false, and only after
                    // it completes, the default call.
                    Observable.Concat(
                        adManager.ShowBannerAsObservable(false),
                        adManager.ShowBannerAsObservable()
                    ).Subscribe().AddTo(this);
                });
            });

            FindObjectsOfType<Character.CharacterController>().ToList().ForEach(ctrl => { ctrl.Initialize(); });
            SceneUtility.SingularLoadScene(SceneInfo.SceneEnum.Header.ToString());

            this.GetManager<KpiManager>();

            var localAccess = this.GetManager<PurchaseManager>().PurchaseManage.LocalAccess;
            // CatchIgnore drops errors from the access stream, so if it fails the remove-ad and
            // shop controls stay hidden. The null checks use Unity's overloaded comparison, which
            // skips objects destroyed before access arrives.
            localAccess.CatchIgnore().Subscribe((IPurchaseAccess access) =>
            {
                if (_removeAd != null)
                {
                    _removeAd.gameObject.SetActive(true);
                }

                if (_btnShop != null)
                {
                    _btnShop.gameObject.SetActive(true);
                }
            });

            if (_firstStart)
            {
                _firstStart = false;
                // 스타트 시 뮤직 액션
                if (SoundManager.Instance.IsMusicOff() ==  false && SoundManager.Instance.MusicState != default)
                {
                    SoundManager.Instance.PlayMusic(SoundManager.Instance.background);
                }
            }
            
            _btnShop.OnClickAsObservable().Subscribe(_ =>
            {
                SoundManager.Instance.PlaySound(SoundManager.Instance.button);
                this.GetManager<SceneFlow>().NavigationService.Navigator.MoveNavigate.NavigateAsyncAsObservable(SceneInfo.SceneEnum.Store,
                        "Home → Shop")
                    .Subscribe();
            });
            
            _btnStart.OnClickAsObservable().Subscribe(_ =>
            {
                SoundManager.Instance.PlaySound(SoundManager.Instance.button);
                this.GetManager<SceneFlow>().NavigationService.Navigator.MoveNavigate.NavigateAsyncAsObservable(SceneInfo.SceneEnum.Game,
                        "Home → Game")
                    .Subscribe();
            });

            _btnLevel.OnClickAsObservable().Subscribe(_ =>
            {
                SoundManager.Instance.PlaySound(SoundManager.Instance.button);
                // Ten levels make up one pack, so level 1 through 10 opens pack 1 and level 11
                // opens pack 2.
                var packNum = (GameManager.LastSelectedLevel - 1) / UnlockManager.LEVELS_PER_PACK + 1;

                // The pack number travels as the navigation argument; LevelPackScene reads it back
                // as LatestArgument to scroll to that pack.
                var argument = new Arguments.LevelPackArgument()
                {
                    PackNumber = packNum
                };

                this.GetManager<SceneFlow>().NavigationService.Navigator.MoveNavigate.NavigateAsyncAsObservable(
                    SceneInfo.SceneEnum.LevelPack, argument).Subscribe();
            });
        }
    }
}
