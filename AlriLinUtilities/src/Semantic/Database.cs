using System;
using System.IO;
using AlriLin.DI;
using UniRx;
using UnityEngine;

namespace AlriLin.Semantic
{
    /// <summary>
    /// A manager kept for the whole run; Instance creates it on first use.
    /// </summary>
    public class Database<T> : BaseManager where T : Database<T>
    {
        public static T Instance => Container.BindToManager<T>();

        protected override void SetupLifeCycle(Scope scope)
        {
            base.SetupLifeCycle(scope);
            scope.DontDestroy();
        }
    }

    /// <summary>
    /// A record that saves and loads itself through its subclass's storage. The actions offered write and read the
    /// record's serialized fields for storages that keep a binary stream.
    /// </summary>
    public abstract class ActiveRecord<T> : IDisposable where T : ActiveRecord<T>
    {
        public IObservable<Unit> SaveAsObservable() => Saving(writer => writer.Write(JsonUtility.ToJson(this)));

        public IObservable<Unit> LoadAsObservable() => Loading(reader => JsonUtility.FromJsonOverwrite(reader.ReadString(), this));

        protected abstract IObservable<Unit> Saving(Action<BinaryWriter> action);

        protected abstract IObservable<Unit> Loading(Action<BinaryReader> action);

        public virtual void Dispose()
        {
        }
    }
}
