using System;
using System.Collections.Generic;
using AlriLin.Hook;
using UnityEngine;
using Object = UnityEngine.Object;

namespace AlriLin.DI
{
    /// <summary>
    /// A manager lives in the scene it was first asked for in, unless its SetupLifeCycle keeps it for the whole run.
    /// </summary>
    public class BaseManager : MonoBehaviour
    {
        protected virtual void InstallBindings(ModuleInject inject)
        {
        }

        protected virtual void SetupLifeCycle(Scope scope)
        {
        }

        internal void Bind()
        {
            InstallBindings(new ModuleInject());
            SetupLifeCycle(new Scope(this));
        }
    }

    public sealed class ModuleInject
    {
        internal ModuleInject()
        {
        }
    }

    public sealed class Scope
    {
        private readonly Component _manager;

        internal Scope(Component manager) => _manager = manager;

        public void DontDestroy() => Object.DontDestroyOnLoad(_manager.gameObject);
    }

    public static class Container
    {
        private static readonly Dictionary<Type, MonoBehaviour> Managers = new Dictionary<Type, MonoBehaviour>();

        /// <summary>
        /// The living manager of type T, else a new one: from the prefab "Managers/&lt;TypeName&gt;" if there is one,
        /// bound (for a BaseManager), then handed to each IManagerHook in its own hierarchy.
        /// </summary>
        public static T BindToManager<T>() where T : MonoBehaviour
        {
            if (Managers.TryGetValue(typeof(T), out var found) && found) return (T)found;

            var prefab = Resources.Load<T>("Managers/" + typeof(T).Name);
            var manager = prefab ? Object.Instantiate(prefab) : new GameObject(typeof(T).Name).AddComponent<T>();
            Managers[typeof(T)] = manager;
            (manager as BaseManager)?.Bind();
            foreach (var hook in manager.GetComponentsInChildren<IManagerHook>()) hook.Hook(manager);
            return manager;
        }
    }

    public static class DiExtends
    {
        public static T GetManager<T>(this Component component) where T : MonoBehaviour => Container.BindToManager<T>();
    }
}
