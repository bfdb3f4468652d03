/*
 * Collectible coin: on Start it looks up its UniqueKey in the stage coin record and removes itself
 * after 0.01 s if that key is already recorded as collected. Otherwise it waits for a
 * Character-tagged trigger contact whose CharacterController reports IsPlayer. It then marks
 * itself taken, destroys its object, plays the coin sound, and passes its key and count to the
 * record through PreGetCoin. Its CoinData travels as JSON through JsonData and ApplyJson.
 */
using System.Collections;
using _DrawDotGame.Scripts.Gameplay.Character;
using _DrawDotGame.Scripts.Saving;
using AlriLin.Semantic;
using UnityEngine;
using _DrawDotGame.Scripts.Services;

namespace _DrawDotGame.Scripts.Gameplay.Obstacle {
  [RequireComponent(typeof(Rigidbody2D), typeof(Collider2D))]
  public class Coin : MonoBehaviour, IIndividualData {
    private const string HitTag = "Character";
    [SerializeField]
    private CoinData _coinData;
    /// <summary>
    /// Set on the first pickup so a second trigger contact in the same frame cannot report the coin
    /// twice.
    /// </summary>
    private bool _isGot = false;
    public string JsonData => JsonUtility.ToJson(_coinData);
    private StageCoinRecord _record;
    private void Start() {
      _record = Database<UserDatabase>.Instance.StageCoinRecord;
      var isGot = _record.IsGot(_coinData.UniqueKey);
      Debug.Log(isGot);
      if (isGot) {
        Destroy(gameObject, 0.01f);
      }
    }
    public void ApplyJson(string json) {
      _coinData = JsonUtility.FromJson<CoinData>(json);
    }
    private void OnTriggerEnter2D(Collider2D other) {
      if (_isGot || !other.CompareTag(HitTag)) {
        return;
      }
      if (other.GetComponent<CharacterController>().IsPlayer) {
        _isGot = true;
        StartCoroutine(GotAnimation());
        Increase();
      }
    }
    private void Increase() {
      SoundManager.Instance.PlaySound(SoundManager.Instance.coin, false, true, 1);
      _record.PreGetCoin(_coinData.UniqueKey, _coinData.Count);
    }
    private IEnumerator GotAnimation() {
      Destroy(gameObject);
      yield break;
    }
  }
}
