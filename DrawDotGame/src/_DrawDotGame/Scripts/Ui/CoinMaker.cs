using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace _DrawDotGame.Scripts.Ui
{
    /// <summary>
    /// Fills its coin image by the share of the level's coins collected.
    /// </summary>
    public class CoinMaker : MonoBehaviour
    {
        #region serialize

        [SerializeField] private Image _imgCoin;

        #endregion

        public FloatReactiveProperty CoinGettedPropterty { get; } = new FloatReactiveProperty();

        private void Start()
        {
            CoinGettedPropterty.Subscribe(share => _imgCoin.fillAmount = share).AddTo(this);
        }
    }
}
