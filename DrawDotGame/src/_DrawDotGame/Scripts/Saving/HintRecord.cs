/*
 * Keeps a running hint count and stores it in PlayerPrefs as JSON under one fixed key. Callers
 * change the count through UpdateHintCountAsObservable, which updates the in-memory value at once
 * and hands back the save sequence. Loading overwrites the same HintData instance in place, so
 * anything subscribed to Hint.HintCount keeps its subscription across a load.
 */
using System;
using System.IO;
using AlriLin.Semantic;
using UniRx;
using UnityEngine;

namespace _DrawDotGame.Scripts.Saving
{
    [Serializable]
    public class HintRecord : ActiveRecord<HintRecord>
    {
        private const string SaveKey = "HintRecord";
        public HintRecord.HintData Hint => _hintData;

        [SerializeField] private readonly HintData _hintData = new HintData();

        /// <summary>
        /// Adds value to the current count, so a negative value spends hints: 3 + -1 gives 2.
        /// SetValueAndForceNotify notifies subscribers even when value is 0 and the count is
        /// unchanged.
        /// </summary>
        public IObservable<Unit> UpdateHintCountAsObservable(int value)
        {
            _hintData.HintCount.SetValueAndForceNotify(_hintData.HintCount.Value + value);
            return SaveAsObservable();
        }

        protected override IObservable<Unit> Saving(Action<BinaryWriter> action)
        {
            return Observable.Create<Unit>(observer =>
            {
                var text = JsonUtility.ToJson(_hintData);
                PlayerPrefs.SetString(SaveKey, text);
                PlayerPrefs.Save();
                observer.OnNext(Unit.Default);
                observer.OnCompleted();
                return Disposable.Empty;
            });
        }

        protected override IObservable<Unit> Loading(Action<BinaryReader> action)
        {
            return Observable.Create<Unit>(observer =>
            {
                // With no saved entry, the data stays at its defaults and the sequence still
                // completes normally.
                if (!PlayerPrefs.HasKey(SaveKey))
                {
                    observer.OnNext(Unit.Default);
                    observer.OnCompleted();
                    return Disposable.Empty;
                }

                var loadText = PlayerPrefs.GetString(SaveKey);
                JsonUtility.FromJsonOverwrite(loadText, _hintData);

                observer.OnNext(Unit.Default);
                observer.OnCompleted();
                return Disposable.Empty;
            });
        }

        [Serializable]
        public class HintData : ISerializationCallbackReceiver
        {
            public readonly IntReactiveProperty HintCount = new IntReactiveProperty();

            [SerializeField] private int _hint;

            /// <summary>
            /// JsonUtility writes _hint, not the reactive property, so the live value is copied in
            /// just before serialization.
            /// </summary>
            public void OnBeforeSerialize()
            {
                _hint = HintCount.Value;
            }

            public void OnAfterDeserialize()
            {
                HintCount.Value = _hint;
            }
        }
    }
}
