using _DrawDotGame.Scripts.Services;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

namespace _DrawDotGame.Scripts.Gameplay {
  /// <summary>
  /// Asks GameManager for the level's hint, which it pays for (in the level editor, draws the next hint line).
  /// </summary>
  public class HintButton : MonoBehaviour {
    [SerializeField]
    private Button _btnHint;
    [SerializeField]
    private GameManager _gameManager;

    private void Start() {
      _btnHint.OnClickAsObservable()
      .Subscribe(_ => {
        SoundManager.Instance.PlaySound(SoundManager.Instance.button);
        _gameManager.ShowHint();
      })
      .AddTo(this);
    }
  }
}
