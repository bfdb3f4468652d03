/*
 * AfterDraw signals the Commander that subscribers see as the IObservable<Unit> stream
 * OnAfterDrawingAsObservable.
 */
using System;
using AlriLin.Utilities;
using UniRx;

namespace _DrawDotGame.Scripts.Gameplay
{
    public class GamePlayEvent : IGamePlayEventGetter, IGamePlayEventSetter
    {
        private Commander OnAfterDrawing { get; } = new Commander();
        public IObservable<Unit> OnAfterDrawingAsObservable => OnAfterDrawing;

        public void AfterDraw()
        {
            OnAfterDrawing.Done();
        }
    }
}
