/*
 * Wraps Firebase start-up and remote config in UniRx observables. The dependency check and the
 * fetch are both deferred, so each subscription starts a new task. FromTask turns the finished
 * task into one value and a completion, or into an error when the task faulted.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using AlriLin.DI;
using Firebase;
using Firebase.RemoteConfig;
using UniRx;

namespace Game.Scripts.Firebase
{
    /// <summary>
    /// Firebase's start and its remote config, each answered once its task is done.
    /// </summary>
    public class FirebaseManager : BaseManager
    {
        /// <summary>
        /// True when Firebase reports its dependencies available.
        /// </summary>
        public IObservable<bool> InitializAsObservable => Observable.Defer(() =>
        {
            var task = FirebaseApp.CheckAndFixDependenciesAsync();
            return FromTask(task, () => task.Result == DependencyStatus.Available);
        });

        public void SetRemoteConfigDefault(Dictionary<string, object> defaults)
        {
            FirebaseRemoteConfig.SetDefaults(defaults);
        }

        public IObservable<Unit> FetchAsObservable()
        {
            // A zero cache expiration fetches fresh values every time; the fetched values take
            // effect only after ActivateFetched.
            return Observable.Defer(() => FromTask(FirebaseRemoteConfig.FetchAsync(TimeSpan.Zero), () =>
            {
                FirebaseRemoteConfig.ActivateFetched();
                return Unit.Default;
            }));
        }

        private static IObservable<T> FromTask<T>(Task task, Func<T> result)
        {
            return Observable.Create<T>(observer =>
            {
                task.ContinueWith(done =>
                {
                    if (done.IsFaulted)
                    {
                        observer.OnError(done.Exception);
                        return;
                    }

                    observer.OnNext(result());
                    observer.OnCompleted();
                }, TaskContinuationOptions.ExecuteSynchronously);
                return Disposable.Empty;
            });
        }
    }
}
