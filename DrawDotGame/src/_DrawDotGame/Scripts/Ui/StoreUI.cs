/*
 * Runs the store panel. Once the purchase service delivers local access, four coin buttons are
 * bound to products 0 to 3, show localized prices and buy coins. A free-coin button plays a reward
 * movie for 100 coins, and the close button hides the panel. During a purchase every button in the
 * scene is disabled until the result arrives, and a dialog then reports success or failure.
 */
using System;
using System.Linq;
using System.Runtime.ExceptionServices;
using _DrawDotGame.Scripts.Saving;
using _DrawDotGame.Scripts.Services;
using _DrawDotGame.Scripts.Ui.Screen;
using Game.Scripts.Ads;
using AlriLin.DI;
using AlriLin.Semantic;
using AlriLin.Utilities.Extends;
using AlriLinExternal.Purchase;
using UniRx;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

namespace _DrawDotGame.Scripts.Ui
{
    public class StoreUI : MonoBehaviour
    {
        /// <summary>
        /// Stored in PlayerPrefs as 1 or 0; a missing key reads as 0, so false.
        /// </summary>
        public static bool IsPurchasedRemoveAd
        {
            get => PlayerPrefs.GetInt("IsPurchasedRemoveAd", 0) == 1;
            set => PlayerPrefs.SetInt("IsPurchasedRemoveAd", (value ? 1 : 0));
        }

        public static bool IsPurchasedHappyBundle
        {
            get => PlayerPrefs.GetInt("IsPurchasedHappyBundle", 0) == 1;
            set => PlayerPrefs.SetInt("IsPurchasedHappyBundle", (value ? 1 : 0));
        }

        private void ApplyPurchaseEvent(IPurchaseAccessGetter access, Button button, int productIndex)
        {
            // productIndex picks the product info by position, and its productId finds the store
            // product whose localized price becomes the button label.
            var productInfo = access.LocalPurchaseRouter.ProductInfos()[productIndex];
            var product = access.LocalPurchaseRouter.ProductCollection.WithID(productInfo.productId);

            button.interactable = true;
            button.GetComponentInChildren<Text>().text = product.metadata.localizedPriceString;

            button.OnClickAsObservable().Subscribe(_ =>
            {
                SoundManager.Instance.PlaySound(SoundManager.Instance.button);

                // Every Button in the scene is disabled while the purchase is pending, so no other
                // button can be pressed until it ends; both outcomes below enable them again.
                FindObjectsOfType<Button>().ToList().ForEach(b => { b.interactable = false; });

                access
                    .Buyer
                    .PurchaseAsObservable(productInfo.productId)
                    .CatchIgnore((Exception ex) =>
                    {
                        FindObjectsOfType<Button>().ToList().ForEach(b => { b.interactable = true; });
                        Dialog.Show(FailedDialogMessage(productInfo.info));
                        Debug.LogError(ex);
                    })
                    .Subscribe(productId =>
                    {
                        FindObjectsOfType<Button>().ToList().ForEach(b => { b.interactable = true; });

                        // The amount passed to the coin record is productInfo.Value converted to
                        // an integer.
                        Database<UserDatabase>.Instance.CoinRecord.UpdateCoinCountAsObservable(productInfo.Value.ToInt().Result)
                            .Subscribe().AddTo(this);

                        Dialog.Show(OkDialogMessage(productInfo.info));
                    });
            }).AddTo(this);
        }

        private void Start()
        {
            var purchaseManager = this.GetManager<PurchaseManager>();

            // If getting purchase access fails, the four coin buttons are disabled and no purchase
            // handlers are bound.
            purchaseManager.PurchaseManage.LocalAccess
                .CatchIgnore((Exception ex) =>
                {
                    _coin900Button.interactable = false;
                    _coin5500Button.interactable = false;
                    _coin11000Button.interactable = false;
                    _coin24000Button.interactable = false;
                })
                .Subscribe(access =>
                {
                    ApplyPurchaseEvent(access, _coin900Button, 0);
                    ApplyPurchaseEvent(access, _coin5500Button, 1);
                    ApplyPurchaseEvent(access, _coin11000Button, 2);
                    ApplyPurchaseEvent(access, _coin24000Button, 3);
                });

            // The free-coin button shows only while a reward movie can be shown, and its
            // visibility is checked again after each attempt.
            _btnFreeCoin.gameObject.SetActive(this.GetManager<AdManager>().CanShowRewardMovie);

            _btnFreeCoin.OnClickAsObservable().Subscribe(_ =>
            {
                SoundManager.Instance.PlaySound(SoundManager.Instance.button);
                SoundManager.Instance.PauseMusic();
                // Music is resumed whether the movie fails or completes; the empty error handler
                // in the final Subscribe keeps a failed movie from throwing.
                this.GetManager<AdManager>()
                    .ShowRewardMovieAsObservable()
                    .DoOnError(exception =>
                    {
                        SoundManager.Instance.ResumeMusic();
                        _btnFreeCoin.gameObject.SetActive(this.GetManager<AdManager>().CanShowRewardMovie);
                    })
                    .DoOnCompleted(() =>
                    {
                        SoundManager.Instance.ResumeMusic();

                        // Only a completed movie grants coins: 100 is passed to the coin record
                        // update.
                        Database<UserDatabase>.Instance
                            .CoinRecord.UpdateCoinCountAsObservable(100)
                            .Subscribe().AddTo(this);

                        _btnFreeCoin.gameObject.SetActive(this.GetManager<AdManager>().CanShowRewardMovie);
                    })
                    .Subscribe(_ => { }, _ => { });
            });

            _btnClose.OnClickAsObservable()
                .Subscribe(_ =>
                {
                    // Closing hides the panel by deactivating its GameObject.
                    gameObject.SetActive(false);
                });
        }

        private static Dialog.ConfirmMessage OkDialogMessage(string info)
        {
            return new Dialog.ConfirmMessage("Confirm", $"Bought {info}.", "OK");
        }

        private static Dialog.ConfirmMessage FailedDialogMessage(string info)
        {
            return new Dialog.ConfirmMessage("Confirm", $"Purchase failed: {info}.", "OK");
        }

        #region SerializeFields

        [SerializeField] private Button _btnClose;
        [SerializeField] private Button _btnFreeCoin;
        [SerializeField] private Button _coin900Button;
        [SerializeField] private Button _coin5500Button;
        [SerializeField] private Button _coin11000Button;
        [SerializeField] private Button _coin24000Button;

        #endregion
    }
}
