/*
 * Pencil cursor whose animator triggers and scratching sound follow a state property. It also runs
 * a scripted demo that moves the pencil along a path with iTween. The demo observable emits once
 * when the tween starts and completes one second after it ends, and cancelling it removes the
 * tween. The prefab is loaded from Resources through an observable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;

namespace _DrawDotGame.Scripts.Gameplay {
  public class Pencil : MonoBehaviour {
    [SerializeField]
    private Animator _animatorPencil;
    [SerializeField]
    private AudioSource _audioWritePencil;

    public enum State {
      Idle = 0,
      WriteStart,
      Writing,
      WriteWait,
      Finish
    }

    private Subject<Unit> _movePencilAnimationSubject;

    private readonly ReactiveProperty<State> _stateProperty = new ReactiveProperty<State>(State.Idle);
    public State PencilState {
      get {
        return _stateProperty.Value;
      }
      set {
        // Force-notify so setting the same state again reruns its branch, for example moving to
        // the mouse on each Writing update.
        _stateProperty.SetValueAndForceNotify(value);
      }
    }

    public static IObservable<Pencil> LoadResourcesAsObservable() {
      return Observable.Create<Pencil>(observer => {
        // Emits the loaded prefab asset, not an instance, and emits null when nothing exists at
        // that path.
        var obj = Resources.Load<Pencil>("Game/Pencil");
        observer.OnNext(obj);
        observer.OnCompleted();
        return Disposable.Empty;
      });
    }

    private void Start() {
      _stateProperty.Subscribe(state => {
        switch (state) {
          case State.Idle:
            break;
          case State.WriteStart:
            transform.position = Input.mousePosition;
            _animatorPencil.SetTrigger("Write");
            _animatorPencil.SetBool("IsWriting", false);

            _audioWritePencil.mute = true;
            break;
          case State.Writing:
            transform.position = Input.mousePosition;
            _animatorPencil.SetBool("IsWriting", true);
            _audioWritePencil.mute = false;
            break;
          case State.WriteWait:
            _animatorPencil.SetBool("IsWriting", false);
            break;
          case State.Finish:
            _animatorPencil.SetBool("IsWriting", false);
            _animatorPencil.SetTrigger("FadeOut");
            _audioWritePencil.mute = true;

            break;
          default:
            throw new ArgumentOutOfRangeException("state", state, null);
        }
      });
    }

    public IObservable<Unit> MovePencilAnimationAsObservable(List<Vector3> path) {
      return Observable.Create<Unit>(observer => {
        // Each new subscription discards the previous subject, so only the newest run receives the
        // tween callbacks.
        if (_movePencilAnimationSubject != null) {
          _movePencilAnimationSubject.Dispose();
          _movePencilAnimationSubject = null;
        }
        _movePencilAnimationSubject = new Subject<Unit>();
        // Path points are scaled by 48 into local units; an empty path makes First throw.
        var localPath = path.Select(v3 => v3 * 48f).ToArray();
        transform.localPosition = path.First() * 48f;
        // iTween calls the onstart and oncomplete methods by name on this object; the move takes
        // two seconds.
        iTween.MoveTo(gameObject, iTween.Hash(
          "onstart", "OnStartPencilTween",
          "onstarttarget", gameObject,
          "oncomplete", "OnCompletePencilTween",
          "oncompletetarget", gameObject,
          "path", localPath,
          "time", 2f,
          "islocal", true,
          "easetype", iTween.EaseType.easeInOutQuint));
        return _movePencilAnimationSubject.Subscribe(observer);
      }).DoOnCancel(() => {
        var tween = GetComponent<iTween>();
        if (tween != null) {
          Destroy(tween);
        }
      });
    }

    private void OnStartPencilTween() {
      _animatorPencil.SetTrigger("Write");
      _movePencilAnimationSubject.OnNext(Unit.Default);
    }

    private void OnCompletePencilTween() {
      _animatorPencil.SetTrigger("FadeOut");
      // Completion reaches the subscriber one second after the fade-out trigger, about three
      // seconds after the tween began.
      Observable.Timer(TimeSpan.FromSeconds(1))
      .DoOnCompleted(_movePencilAnimationSubject.OnCompleted)
      .Subscribe()
      .AddTo(this);
    }
  }
}
