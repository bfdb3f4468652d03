using AlriLin.DI;
using AlriLin.URP.Window;
using UniRx;
using UnityEngine;

namespace AlriLin.URP.Ui
{
    /// <summary>
    /// The windows of the scene it lives in.
    /// </summary>
    public class Ui : BaseManager
    {
        public ScenePresenter ScenePresenter { get; private set; }

        protected override void InstallBindings(ModuleInject inject)
        {
            base.InstallBindings(inject);
            ScenePresenter = new ScenePresenter(transform);
        }
    }

    public class ScenePresenter
    {
        private readonly Transform _root;

        internal ScenePresenter(Transform root) => _root = root;

        /// <summary>The window prefab at that Resources path, opened under the scene's Ui.</summary>
        public WindowPresenterBase OpenWindow(string path)
        {
            var window = Object.Instantiate(Resources.Load<WindowPresenterBase>(path), _root);
            window.OpenAsObservable().Subscribe();
            return window;
        }
    }
}
