using System;
using UniRx;

namespace _DrawDotGame.Scripts.Gameplay
{
    public enum GameState
    {
        Prepare,
        Playing,
        GameClear,
        GameOver,
        Restart,
    }

    public enum Mode
    {
        GameplayMode,
        LevelEditorMode,
    }

    public interface IGamePlayEventGetter
    {
        IObservable<Unit> OnAfterDrawingAsObservable { get; }
    }

    public interface IGamePlayEventSetter
    {
        void AfterDraw();
    }
}
