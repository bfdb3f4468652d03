// Replacement for UniRx (not served by any registry here): the members the game and the maker's library call,
// handing the operator work on to System.Reactive. Time runs on the engine stand-in's frames (see Dispatcher.cs).
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Concurrency;
using UnityEngine;
using Rx = System.Reactive.Linq.Observable;
using RxSubject = System.Reactive.Subjects.Subject<object>;

namespace UniRx
{
    public struct Unit
    {
        public static Unit Default => default;
    }

    public enum FrameCountType { Update, EndOfFrame }

    internal interface ICompletable
    {
        void OnCompleted();
    }

    public sealed class Subject<T> : IObserver<T>, IObservable<T>, IDisposable, ICompletable
    {
        private readonly System.Reactive.Subjects.Subject<T> _inner = new System.Reactive.Subjects.Subject<T>();

        public void OnNext(T value) => _inner.OnNext(value);
        public void OnError(Exception error) => _inner.OnError(error);
        public void OnCompleted() => _inner.OnCompleted();
        public IDisposable Subscribe(IObserver<T> observer) => _inner.Subscribe(observer);
        public void Dispose() => _inner.Dispose();
    }

    /// <summary>Subscribers get the current value first; setting an equal value notifies nobody.</summary>
    public class ReactiveProperty<T> : IObservable<T>
    {
        /// <summary>
        /// UniRx's ReactiveProperty is also IDisposable and completes its subscribers when
        /// disposed. This stub has no Dispose, and nothing completes _changes, so its subscribers
        /// never get OnCompleted.
        /// </summary>
        private readonly Subject<T> _changes = new Subject<T>();
        private T _value;

        public ReactiveProperty() { }

        public ReactiveProperty(T initialValue) => _value = initialValue;

        public T Value
        {
            get => _value;
            set
            {
                if (!EqualityComparer<T>.Default.Equals(_value, value)) SetValueAndForceNotify(value);
            }
        }

        public void SetValueAndForceNotify(T value)
        {
            _value = value;
            _changes.OnNext(value);
        }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            observer.OnNext(_value);
            return _changes.Subscribe(observer);
        }
    }

    public class BoolReactiveProperty : ReactiveProperty<bool>
    {
        public BoolReactiveProperty() { }
        public BoolReactiveProperty(bool initialValue) : base(initialValue) { }
    }

    public class IntReactiveProperty : ReactiveProperty<int>
    {
        public IntReactiveProperty() { }
        public IntReactiveProperty(int initialValue) : base(initialValue) { }
    }

    public class FloatReactiveProperty : ReactiveProperty<float>
    {
        public FloatReactiveProperty() { }
        public FloatReactiveProperty(float initialValue) : base(initialValue) { }
    }

    public static class Disposable
    {
        public static readonly IDisposable Empty = System.Reactive.Disposables.Disposable.Empty;

        public static IDisposable Create(Action dispose) => System.Reactive.Disposables.Disposable.Create(dispose);
    }

    public sealed class CompositeDisposable : IDisposable
    {
        private readonly List<IDisposable> _items = new List<IDisposable>();
        private bool _isDisposed;

        public void Add(IDisposable item)
        {
            if (_isDisposed) item.Dispose();
            else _items.Add(item);
        }

        public void Dispose()
        {
            _isDisposed = true;
            var items = _items.ToArray();
            _items.Clear();
            Array.ForEach(items, i => i.Dispose());
        }
    }

    public static class ObservableExtensions
    {
        public static IDisposable Subscribe<T>(this IObservable<T> source) => source.Subscribe(_ => { });

        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext) =>
            source.Subscribe(Observer.Create(onNext));

        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext, Action<Exception> onError) =>
            source.Subscribe(Observer.Create(onNext, onError));

        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext, Action<Exception> onError, Action onCompleted) =>
            source.Subscribe(Observer.Create(onNext, onError, onCompleted));
    }

    public static class DisposableExtensions
    {
        public static T AddTo<T>(this T disposable, CompositeDisposable container) where T : IDisposable
        {
            container.Add(disposable);
            return disposable;
        }

        public static T AddTo<T>(this T disposable, Component component) where T : IDisposable =>
            disposable.AddTo(component ? component.gameObject : null);

        /// <summary>Disposed when the object is destroyed (at once if it already is).</summary>
        public static T AddTo<T>(this T disposable, GameObject gameObject) where T : IDisposable
        {
            if (!gameObject) disposable.Dispose();
            else Triggers.ObservableEventTrigger.Of(gameObject).Disposables.Add(disposable);
            return disposable;
        }
    }

    public static partial class Observable
    {
        public static IObservable<T> Create<T>(Func<IObserver<T>, IDisposable> subscribe) => Rx.Create(subscribe);
        public static IObservable<T> Defer<T>(Func<IObservable<T>> factory) => Rx.Defer(factory);
        public static IObservable<T> Empty<T>() => Rx.Empty<T>(ImmediateScheduler.Instance);
        public static IObservable<T> Throw<T>(Exception error) => Rx.Throw<T>(error, ImmediateScheduler.Instance);
        public static IObservable<T> Return<T>(T value) => Rx.Return(value, ImmediateScheduler.Instance);
        public static IObservable<Unit> ReturnUnit() => Return(Unit.Default);
        public static IObservable<int> Range(int start, int count) => Rx.Range(start, count, ImmediateScheduler.Instance);
        public static IObservable<T> ToObservable<T>(this IEnumerable<T> source) => Rx.ToObservable(source, ImmediateScheduler.Instance);
        public static IObservable<T> Concat<T>(params IObservable<T>[] sources) => Rx.Concat(sources);
        public static IObservable<T> Concat<T>(this IObservable<T> first, IObservable<T> second) => Rx.Concat(first, second);
        public static IObservable<T> Repeat<T>(this IObservable<T> source) => Rx.Repeat(source);

        /// <summary>One Unit once every source has completed.</summary>
        public static IObservable<Unit> WhenAll(IEnumerable<IObservable<Unit>> sources) =>
            Rx.Select(Rx.LastOrDefaultAsync(Rx.Merge(sources, ImmediateScheduler.Instance)), _ => Unit.Default);

        public static IObservable<T> Where<T>(this IObservable<T> source, Func<T, bool> predicate) => Rx.Where(source, predicate);
        public static IObservable<TR> Select<T, TR>(this IObservable<T> source, Func<T, TR> selector) => Rx.Select(source, selector);
        public static IObservable<TR> SelectMany<T, TR>(this IObservable<T> source, Func<T, IObservable<TR>> selector) => Rx.SelectMany(source, selector);
        public static IObservable<T> Take<T>(this IObservable<T> source, int count) => Rx.Take(source, count);
        public static IObservable<T> TakeWhile<T>(this IObservable<T> source, Func<T, bool> predicate) => Rx.TakeWhile(source, predicate);
        public static IObservable<TA> Scan<T, TA>(this IObservable<T> source, TA seed, Func<TA, T, TA> accumulator) => Rx.Scan(source, seed, accumulator);
        public static IObservable<T> Do<T>(this IObservable<T> source, Action<T> onNext) => Rx.Do(source, onNext);
        public static IObservable<T> DoOnError<T>(this IObservable<T> source, Action<Exception> onError) => Rx.Do(source, _ => { }, onError);
        public static IObservable<T> DoOnCompleted<T>(this IObservable<T> source, Action onCompleted) => Rx.Do(source, _ => { }, onCompleted);
        public static IObservable<T> DistinctUntilChanged<T>(this IObservable<T> source) => Rx.DistinctUntilChanged(source);
        public static IObservable<Unit> AsUnitObservable<T>(this IObservable<T> source) => Rx.Select(source, _ => Unit.Default);

        public static IObservable<T> Catch<T, TException>(this IObservable<T> source, Func<TException, IObservable<T>> handler)
            where TException : Exception => Rx.Catch(source, handler);

        public static IObservable<T> CatchIgnore<T>(this IObservable<T> source) => source.Catch((Exception _) => Empty<T>());

        public static IObservable<T> CatchIgnore<T, TException>(this IObservable<T> source, Action<TException> errorAction)
            where TException : Exception => source.Catch((TException e) =>
        {
            errorAction(e);
            return Empty<T>();
        });

        /// <summary>Runs the action for each value, then gives one Unit when the source completes.</summary>
        public static IObservable<Unit> ForEachAsync<T>(this IObservable<T> source, Action<T> onNext) =>
            Rx.Select(Rx.LastOrDefaultAsync(Rx.Do(source, onNext)), _ => Unit.Default);

        /// <summary>The action runs when the subscription is disposed before the source ends.</summary>
        public static IObservable<T> DoOnCancel<T>(this IObservable<T> source, Action onCancel) => Rx.Create<T>(observer =>
        {
            var ended = false;
            var subscription = source.Subscribe(Observer.Create<T>(observer.OnNext,
                e => { ended = true; observer.OnError(e); },
                () => { ended = true; observer.OnCompleted(); }));
            return Disposable.Create(() =>
            {
                if (!ended) onCancel();
                subscription.Dispose();
            });
        });
    }
}
