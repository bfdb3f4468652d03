using System;
using UniRx;

namespace AlriLin.Utilities
{
    /// <summary>
    /// A signal without a value: each Done reaches the current subscribers.
    /// </summary>
    public class Commander : IObservable<Unit>
    {
        private readonly Subject<Unit> _subject = new Subject<Unit>();

        public void Done() => _subject.OnNext(Unit.Default);

        public IDisposable Subscribe(IObserver<Unit> observer) => _subject.Subscribe(observer);
    }
}
