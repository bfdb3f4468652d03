using System;
using UniRx;

namespace AlriLin.Utilities
{
    /// <summary>
    /// A one-time signal without a value: the first Done reaches the current subscribers and
    /// completes it; later calls do nothing.
    /// </summary>
    public class Commander : IObservable<Unit>
    {
        private readonly Subject<Unit> _subject = new Subject<Unit>();

        public void Done()
        {
            _subject.OnNext(Unit.Default);
            _subject.OnCompleted();
        }

        public IDisposable Subscribe(IObserver<Unit> observer) => _subject.Subscribe(observer);
    }
}
