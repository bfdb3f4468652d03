/*
 * Checks buying, the collect-star offer and ad distribution through the Play harness. Outcomes are
 * steered by save JSON, a random seed, BillingStandIn.AnswerPaid, and by removing the purchase
 * manager or the catalog folder. Private ad state is read by reflection.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using _DrawDotGame.Scripts.LevelEditor;
using _DrawDotGame.Scripts.Saving;
using _DrawDotGame.Scripts.Ui;
using AlriLin.DI;
using AlriLin.Procedure.Scene;
using AlriLin.Semantic;
using AlriLinExternal.Purchase;
using Game.Scripts.Ads;
using Game.Scripts.Ads.Networks;
using UniRx;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace DrawDotGame.Tests
{
    /// <summary>The rules of buying, the collect-star offer and the ads' distribution.</summary>
    public class ShopAndAdsRuleTests
    {
        /// <summary>
        /// Reads the live coin balance, which a failed purchase must leave at the starting 50.
        /// </summary>
        private static int Coins => Database<UserDatabase>.Instance.CoinRecord.CoinCount.Value;

        [Fact]
        public void AnUnpaidPurchase_ReenablesEveryButton_AndShowsAFailureDialog()
        {
            using var play = new Play();
            // With no payment, the 900-coin buy ends in the failure dialog, and every shop button
            // becomes usable again.
            play.Do("wait 0.1", "click Shop", "wait 1.5", "click Coin900");
            Assert.Equal("Purchase failed: 900 coins.", Play.Get<Text>("Body").text);
            Assert.All(new[] { "Close", "FreeCoin", "Coin900", "Coin24000" }, b => Assert.True(Play.Get<Button>(b).interactable));
            Assert.Equal(50, Coins);
        }

        [Fact]
        public void WithoutPurchaseAccess_TheProductButtonsStayDisabled()
        {
            using var play = new Play();
            // The purchase manager is destroyed and Resources points at an empty folder, so the
            // Store has neither. It is opened straight by navigation, and all four product buttons
            // must stay disabled.
            Object.Destroy(Container.BindToManager<PurchaseManager>().gameObject);
            UnityEngine.Resources.Root = Directory.CreateDirectory(Path.Combine(play.Data, "no catalog")).FullName;
            play.Do("wait 0.1");
            Container.BindToManager<SceneFlow>().NavigationService.Navigator.MoveNavigate
                .NavigateAsyncAsObservable(SceneInfo.SceneEnum.Store, null).Subscribe();
            play.Do("wait 1.5");
            Assert.Equal("Store", SceneManager.GetActiveScene().name);
            Assert.All(new[] { "Coin900", "Coin5500", "Coin11000", "Coin24000" }, b => Assert.False(Play.Get<Button>(b).interactable));
        }

        [Theory]
        [InlineData(true, "Bought Remove Ads.")]
        [InlineData(false, "Purchase failed: Remove Ads.")]
        public void TheRemoveAdEntry_RemovesAdsOnlyWhenPaid(bool paid, string message)
        {
            using var play = new Play();
            // A paid answer sets the remove-ads flag and disables its button, while an unpaid one
            // leaves the button usable.
            BillingStandIn.AnswerPaid = paid;
            play.Do("wait 0.1", "click RemoveAd");
            Assert.Equal(paid, StoreUI.IsPurchasedRemoveAd);
            Assert.Equal(message, Play.Get<Text>("Body").text);
            Assert.Equal(!paid, Play.Get<Button>("RemoveAd").interactable);
        }

        [Fact]
        public void RemovedAds_ShowNoBanner_AndAskForNoInterstitial()
        {
            // The seed would have the banner shown by AdMob.
            using var play = new Play("{\"LAST_SELECTED_LEVEL\": 10, \"IsPurchasedRemoveAd\": 1}", seed: 2);
            // Ads are already removed in the save, so no banner shows even under this seed, and
            // _interstitalFrequency stays at 5, the value level 9 leaves.
            play.Do("wait 0.1", "click Start", "wait 1.5");
            Assert.False(Play.Banner.Visible);
            Assert.Equal(5, Play.Field(Play.Ads, "_interstitalFrequency"));
        }

        [Fact]
        public void BelowLevelTen_NoInterstitialIsAskedFor()
        {
            using var play = Play.Level(9);
            Assert.Equal(5, Play.Field(Play.Ads, "_interstitalFrequency"));
        }

        [Theory]
        [InlineData("Collect", 3)]
        [InlineData("Skip", 2)]
        public void ATwoStarWin_OffersTheThirdStarForAVideo(string button, int stars)
        {
            using var play = Play.Level(12);
            // This stroke gives a two-star win. Collect raises the save to three and Skip keeps
            // two, and GameEnd lights as many toggles as stars, with Star3 twinkling only for
            // three.
            play.Stroke(-1.75f, 0f, 1.75f, 0f);
            play.Do("contact Character(Clone)#1 Character(Clone)#2", "wait 1.1");
            Assert.Equal(2, LevelManager.GetLevelStars(12));
            play.Do($"click {button}", "wait 2");
            Assert.Equal(stars, LevelManager.GetLevelStars(12));
            Assert.Equal("GameEnd", SceneManager.GetActiveScene().name);
            Assert.Equal(stars, Object.FindObjectsOfType<Toggle>().Count(t => t.isOn));
            Assert.Equal(stars == 3, Play.Get<Animator>("Star3").GetBool("Twinkle"));
        }

        [Fact]
        public void TheLottery_PutsANetworkFirstByItsShare_AndAllZeroSharesKeepTheArrayOrder()
        {
            using var play = new Play();
            var distributor = Play.Ads.Distributor;
            // Each read of this private property makes a new draw, which is why 1000 reads can be
            // counted.
            var lottery = typeof(AdDistributor).GetProperty("LotteryedNetworks", BindingFlags.Instance | BindingFlags.NonPublic);
            IAdNetwork First() => ((List<IAdNetwork>)lottery.GetValue(distributor))[0];

            distributor.DistributionConfig = new DistributionConfig("Android", new List<DistributionRatio>
                { new DistributionRatio("AppLovin", 100), new DistributionRatio("AdMob", 300) });
            // AdMob holds 300 of 400 shares, or 75 percent, so about 750 of 1000 draws put it
            // first.
            Assert.InRange(Enumerable.Range(0, 1000).Count(_ => First() is AdMob), 700, 800);

            distributor.DistributionConfig = new DistributionConfig("Android", new List<DistributionRatio>
                { new DistributionRatio("AppLovin", 0), new DistributionRatio("AdMob", 0) });
            // With all shares at zero, AppLovin, listed first, leads in all 20 draws.
            Assert.All(Enumerable.Range(0, 20), _ => Assert.IsType<Game.Scripts.Ads.Networks.AppLovin>(First()));
        }

        [Fact]
        public void HidingTheBanner_GoesToEveryNetwork()
        {
            // Seed 2 shows the banner, and hiding it through the ad service must clear it at once.
            using var play = new Play(seed: 2);
            play.Do("wait 0.1");
            Assert.True(Play.Banner.Visible);
            Play.Ads.ShowBannerAsObservable(false).Subscribe();
            Assert.False(Play.Banner.Visible);
        }
    }
}
