// Replacement for UniRx's triggers and UI extensions: one hidden component per object turns the engine's
// messages into observables, completes them and disposes what was added to it when the object is destroyed.
using System;
using System.Collections.Generic;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UniRx.Triggers
{
    public sealed class ObservableEventTrigger : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        private readonly Dictionary<string, ICompletable> _subjects = new Dictionary<string, ICompletable>();
        internal readonly CompositeDisposable Disposables = new CompositeDisposable();

        internal static ObservableEventTrigger Of(GameObject gameObject) =>
            gameObject.GetComponent<ObservableEventTrigger>() ?? gameObject.AddComponent<ObservableEventTrigger>();

        internal IObservable<T> On<T>(string message)
        {
            if (!_subjects.TryGetValue(message, out var subject)) _subjects[message] = subject = new Subject<T>();
            return (Subject<T>)subject;
        }

        private void Raise<T>(string message, T value)
        {
            if (_subjects.TryGetValue(message, out var subject)) ((Subject<T>)subject).OnNext(value);
        }

        private void Update() => Raise("Update", Unit.Default);
        private void FixedUpdate() => Raise("FixedUpdate", Unit.Default);
        private void OnTriggerEnter2D(Collider2D other) => Raise("OnTriggerEnter2D", other);
        private void OnTriggerStay2D(Collider2D other) => Raise("OnTriggerStay2D", other);
        private void OnTriggerExit2D(Collider2D other) => Raise("OnTriggerExit2D", other);
        private void OnCollisionEnter2D(Collision2D other) => Raise("OnCollisionEnter2D", other);
        private void OnCollisionStay2D(Collision2D other) => Raise("OnCollisionStay2D", other);
        public void OnPointerDown(PointerEventData eventData) => Raise("OnPointerDown", eventData);
        public void OnPointerUp(PointerEventData eventData) => Raise("OnPointerUp", eventData);

        private void OnDestroy()
        {
            foreach (var subject in _subjects.Values) subject.OnCompleted();
            Disposables.Dispose();
        }
    }

    public static class ObservableTriggerExtensions
    {
        private static IObservable<T> On<T>(GameObject gameObject, string message) =>
            gameObject ? ObservableEventTrigger.Of(gameObject).On<T>(message) : Observable.Empty<T>();

        /// <summary>
        /// A null component throws here when gameObject is read. UniRx checks for a null component
        /// and gives an empty sequence instead.
        /// </summary>
        public static IObservable<Unit> UpdateAsObservable(this Component component) => On<Unit>(component.gameObject, "Update");
        public static IObservable<Unit> FixedUpdateAsObservable(this Component component) => On<Unit>(component.gameObject, "FixedUpdate");
        public static IObservable<Collider2D> OnTriggerEnter2DAsObservable(this Component component) => component.gameObject.OnTriggerEnter2DAsObservable();
        public static IObservable<Collider2D> OnTriggerEnter2DAsObservable(this GameObject gameObject) => On<Collider2D>(gameObject, "OnTriggerEnter2D");
        public static IObservable<Collider2D> OnTriggerStay2DAsObservable(this Component component) => On<Collider2D>(component.gameObject, "OnTriggerStay2D");
        public static IObservable<Collider2D> OnTriggerExit2DAsObservable(this Component component) => On<Collider2D>(component.gameObject, "OnTriggerExit2D");
        public static IObservable<Collision2D> OnCollisionEnter2DAsObservable(this Component component) => On<Collision2D>(component.gameObject, "OnCollisionEnter2D");
        public static IObservable<Collision2D> OnCollisionStay2DAsObservable(this Component component) => On<Collision2D>(component.gameObject, "OnCollisionStay2D");
        public static IObservable<PointerEventData> OnPointerDownAsObservable(this UIBehaviour component) => On<PointerEventData>(component.gameObject, "OnPointerDown");
        public static IObservable<PointerEventData> OnPointerUpAsObservable(this UIBehaviour component) => On<PointerEventData>(component.gameObject, "OnPointerUp");
    }
}

namespace UniRx
{
    public static class UnityUIComponentExtensions
    {
        public static IObservable<Unit> OnClickAsObservable(this Button button) => Observable.Create<Unit>(observer =>
        {
            void Click() => observer.OnNext(Unit.Default);
            button.onClick.AddListener(Click);
            return Disposable.Create(() => button.onClick.RemoveListener(Click));
        });

        /// <summary>The current isOn first, then each change.</summary>
        public static IObservable<bool> OnValueChangedAsObservable(this Toggle toggle) => Observable.Create<bool>(observer =>
        {
            observer.OnNext(toggle.isOn);
            void Changed(bool isOn) => observer.OnNext(isOn);
            toggle.onValueChanged.AddListener(Changed);
            return Disposable.Create(() => toggle.onValueChanged.RemoveListener(Changed));
        });
    }
}
