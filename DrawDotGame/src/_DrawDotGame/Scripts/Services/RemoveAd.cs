using System;
using _DrawDotGame.Scripts.Ui;
using _DrawDotGame.Scripts.Ui.Screen;
using AlriLin.DI;
using AlriLinExternal.Purchase;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace _DrawDotGame.Scripts.Services
{
    /// <summary>
    /// The Home entry that buys ad removal: paid, ads stay removed; unpaid, the entry comes back with a notice.
    /// </summary>
    public class RemoveAd : MonoBehaviour
    {
        private const string PRODUCT_ID = "remove_ads";

        [SerializeField] private Button _btnRemoveAd;

        private void Start()
        {
            this.GetManager<PurchaseManager>().PurchaseManage.LocalAccess
                .CatchIgnore()
                .Subscribe(access =>
                {
                    var info = access.LocalPurchaseRouter.ProductInfos().Find(p => p.productId == PRODUCT_ID).info;

                    _btnRemoveAd.OnClickAsObservable().Subscribe(_ =>
                    {
                        SoundManager.Instance.PlaySound(SoundManager.Instance.button);
                        _btnRemoveAd.interactable = false;

                        access.Buyer
                            .PurchaseAsObservable(PRODUCT_ID)
                            .CatchIgnore((Exception ex) =>
                            {
                                _btnRemoveAd.interactable = true;
                                Dialog.Show(new Dialog.ConfirmMessage("Confirm", $"Purchase failed: {info}.", "OK"));
                            })
                            .Subscribe(productId =>
                            {
                                StoreUI.IsPurchasedRemoveAd = true;
                                Dialog.Show(new Dialog.ConfirmMessage("Confirm", $"Bought {info}.", "OK"));
                            });
                    }).AddTo(this);
                });
        }
    }
}
