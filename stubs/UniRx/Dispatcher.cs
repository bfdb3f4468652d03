// Replacement for UniRx's main-thread dispatcher: a hidden component whose Update advances a System.Reactive
// virtual-time scheduler by the frame's (scaled) time and runs what was posted for the next frame. Nothing here
// runs on another thread.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using UnityEngine;
using Rx = System.Reactive.Linq.Observable;

namespace UniRx
{
    public sealed class MainThreadDispatcher : MonoBehaviour
    {
        private static MainThreadDispatcher _instance;
        private readonly HistoricalScheduler _scheduler = new HistoricalScheduler();
        private List<(int frame, Action action)> _posted = new List<(int, Action)>();

        private static MainThreadDispatcher Instance
        {
            get
            {
                if (_instance) return _instance;
                var go = new GameObject("MainThreadDispatcher") { hideFlags = HideFlags.HideAndDontSave };
                DontDestroyOnLoad(go);
                return _instance = go.AddComponent<MainThreadDispatcher>();
            }
        }

        internal static IScheduler Scheduler => Instance._scheduler;

        /// <summary>Runs the action in the next frame's update.</summary>
        internal static void Post(Action action) => Instance._posted.Add((Time.frameCount, action));

        private void Update()
        {
            try
            {
                _scheduler.AdvanceBy(TimeSpan.FromSeconds(Time.deltaTime));
            }
            finally
            {
                _scheduler.Stop();
            }
            var actions = _posted.Where(p => p.frame < Time.frameCount).Select(p => p.action).ToList();
            _posted = _posted.Where(p => p.frame >= Time.frameCount).ToList();
            foreach (var action in actions)
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }

    public static partial class Observable
    {
        private static IObservable<T> OnFrame<T>(Action<IObserver<T>> run) => Rx.Create<T>(observer =>
        {
            var cancelled = false;
            MainThreadDispatcher.Post(() =>
            {
                if (!cancelled) run(observer);
            });
            return Disposable.Create(() => cancelled = true);
        });

        private static void AfterFrames(int frames, Action action)
        {
            if (frames <= 0) action();
            else MainThreadDispatcher.Post(() => AfterFrames(frames - 1, action));
        }

        public static IObservable<long> Timer(TimeSpan dueTime) => Rx.Timer(dueTime, MainThreadDispatcher.Scheduler);

        public static IObservable<long> Interval(TimeSpan period) => Rx.Interval(period, MainThreadDispatcher.Scheduler);

        /// <summary>
        /// frameCountType is ignored, and the value always arrives in the next Update, whereas
        /// UniRx waits for the FixedUpdate or end-of-frame point it names.
        /// </summary>
        public static IObservable<Unit> NextFrame(FrameCountType frameCountType = FrameCountType.Update) => OnFrame<Unit>(observer =>
        {
            observer.OnNext(Unit.Default);
            observer.OnCompleted();
        });

        /// <summary>
        /// A negative frameCount delivers at once here, whereas UniRx throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static IObservable<T> DelayFrame<T>(this IObservable<T> source, int frameCount) => Rx.Create<T>(observer =>
            source.Subscribe(System.Reactive.Observer.Create<T>(
                value => AfterFrames(frameCount, () => observer.OnNext(value)),
                observer.OnError,
                () => AfterFrames(frameCount, observer.OnCompleted))));

        /// <summary>The subscription itself is made on the next frame.</summary>
        public static IObservable<T> SubscribeOnMainThread<T>(this IObservable<T> source) => Rx.Create<T>(observer =>
        {
            var subscription = new System.Reactive.Disposables.SingleAssignmentDisposable();
            var pending = OnFrame<T>(o => subscription.Disposable = source.Subscribe(o)).Subscribe(observer);
            return Disposable.Create(() =>
            {
                pending.Dispose();
                subscription.Dispose();
            });
        });

        /// <summary>The operation once it is done, checked each frame.</summary>
        public static IObservable<T> AsAsyncOperationObservable<T>(this T asyncOperation) where T : AsyncOperation => Rx.Create<T>(observer =>
        {
            var cancelled = false;

            void Check()
            {
                if (cancelled) return;
                if (!asyncOperation.isDone)
                {
                    MainThreadDispatcher.Post(Check);
                    return;
                }
                observer.OnNext(asyncOperation);
                observer.OnCompleted();
            }

            Check();
            return Disposable.Create(() => cancelled = true);
        });
    }
}
