using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;

namespace AlriLin.Utilities
{
    /// <summary>
    /// Receivers of one step of a procedure; Run plays them one after another in the order they came.
    /// </summary>
    public class ReceiverSequence<T>
    {
        private readonly List<Func<T, IObservable<Unit>>> _receivers = new List<Func<T, IObservable<Unit>>>();

        public IDisposable Recieve(Func<T, IObservable<Unit>> receiver)
        {
            _receivers.Add(receiver);
            return Disposable.Create(() => _receivers.Remove(receiver));
        }

        public IObservable<Unit> Run(T value) =>
            Observable.Concat(_receivers.Select(r => Observable.Defer(() => r(value))).ToArray());
    }
}
