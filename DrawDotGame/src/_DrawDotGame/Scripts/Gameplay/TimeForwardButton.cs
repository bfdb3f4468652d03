/*
 * Fast-forward button: while the pointer is held down the global time scale is 2, and on release
 * it returns to 1. The button starts non-interactable and becomes interactable the first time
 * GameManager's IsDrew turns true.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using UniRx.Triggers;

namespace _DrawDotGame.Scripts.Gameplay {
  public class TimeForwardButton : MonoBehaviour {
    [SerializeField]
    private Button _btnForward;
    [SerializeField]
    private GameManager _gameManger;
    private readonly BoolReactiveProperty _isForwarding = new BoolReactiveProperty(false);

    private void Start() {
      if (_btnForward == null) {
        _btnForward = GetComponent<Button>();
      }
      if (_gameManger == null) {
        _gameManger = FindObjectOfType<GameManager>();
      }
      _btnForward.interactable = false;
      _btnForward.OnPointerDownAsObservable()
      .Subscribe(_ => {
        _isForwarding.SetValueAndForceNotify(true);
      });

      _btnForward.OnPointerUpAsObservable()
      .Subscribe(_ => {
        _isForwarding.SetValueAndForceNotify(false);
      });

      // DistinctUntilChanged skips the write when a down or up event repeats the current state.
      _isForwarding.DistinctUntilChanged()
      .Subscribe(isForward => {
        Time.timeScale = isForward ? 2 : 1;
      });

      _gameManger.IsDrew.Where(isDrew => isDrew)
      .Subscribe(isDrew => {
        _btnForward.interactable = true;
      });
    }

  }
}
