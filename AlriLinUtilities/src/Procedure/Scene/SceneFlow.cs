using System;
using AlriLin.DI;
using AlriLin.Utilities;
using UniRx;
using UnityEngine.SceneManagement;

namespace AlriLin.Procedure.Scene
{
    /// <summary>
    /// Moves between content scenes, kept for the whole run.
    /// </summary>
    public class SceneFlow : BaseManager
    {
        public NavigationService NavigationService { get; } = new NavigationService();

        protected override void SetupLifeCycle(Scope scope)
        {
            base.SetupLifeCycle(scope);
            scope.DontDestroy();
        }
    }

    public class NavigationService
    {
        public NavigationService() => Navigator = new Navigator(this);

        /// <summary>The argument of the latest navigation, for the scene it loaded.</summary>
        public object LatestArgument { get; internal set; }

        public Navigator Navigator { get; }

        public SceneLoadingSequence SceneLoadingSequence { get; } = new SceneLoadingSequence();
    }

    public class Navigator
    {
        internal Navigator(NavigationService service) => MoveNavigate = new MoveNavigate(service);

        public MoveNavigate MoveNavigate { get; }
    }

    public class MoveNavigate
    {
        private readonly NavigationService _service;

        internal MoveNavigate(NavigationService service) => _service = service;

        /// <summary>
        /// Runs the Before and Do receivers, replaces the current content scene with the target (scenes loaded
        /// through SceneUtility stay, whatever the mode), then runs the After receivers; one Unit at the end.
        /// </summary>
        public IObservable<Unit> NavigateAsyncAsObservable(Enum scene, object argument, LoadSceneMode mode = LoadSceneMode.Single)
        {
            var sequence = _service.SceneLoadingSequence;
            return sequence.Before.Run(Unit.Default)
                .Concat(sequence.Do.Run(Unit.Default))
                .Concat(Observable.Defer(() => Load(scene.ToString(), argument)))
                .Concat(sequence.After.Run(Unit.Default))
                .ForEachAsync(_ => { });
        }

        private IObservable<Unit> Load(string sceneName, object argument)
        {
            _service.LatestArgument = argument;
            SceneManager.UnloadSceneAsync(SceneManager.GetActiveScene());
            var operation = SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive);
            var target = SceneManager.GetSceneAt(SceneManager.sceneCount - 1);
            operation.completed += _ => SceneManager.SetActiveScene(target);
            return operation.AsAsyncOperationObservable().AsUnitObservable();
        }
    }

    public class SceneLoadingSequence
    {
        public ReceiverSequence<Unit> Before { get; } = new ReceiverSequence<Unit>();
        public ReceiverSequence<Unit> Do { get; } = new ReceiverSequence<Unit>();
        public ReceiverSequence<Unit> After { get; } = new ReceiverSequence<Unit>();
    }

    public static class SceneUtility
    {
        /// <summary>Loads the scene beside the others unless it is loaded or loading already.</summary>
        public static void SingularLoadScene(string sceneName)
        {
            if (!SceneManager.GetSceneByName(sceneName).IsValid()) SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive);
        }
    }
}
