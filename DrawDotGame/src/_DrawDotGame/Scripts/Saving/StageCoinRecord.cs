/*
 * Tracks collected coin keys in two tiers. The first is a pending list with a running coin total,
 * filled during play. The second is a set of collected keys stored as JSON in PlayerPrefs.
 * PreGetCoin adds to the pending tier. ApplyGotCoin copies the pending keys into the set and
 * writes the pending total under its own key. ResetPreGetCoin clears the pending tier and deletes
 * that key. Loading restores the set and, if present, the pending total, which UserDatabase reads
 * at startup.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AlriLin.Semantic;
using UniRx;
using UnityEngine;

namespace _DrawDotGame.Scripts.Saving
{
    [Serializable]
    public class StageCoinRecord : ActiveRecord<StageCoinRecord>
    {
        private const string SaveKey = "StageCoinRecord";

        private const string SavePreKey = "PreStageCoinRecord";

        [SerializeField] private readonly StageCoinData _coinData = new StageCoinData();

        private List<string> _preGetCoinKeys { get; } = new List<string>();

        public readonly IntReactiveProperty PreGetCoinCountProperty = new IntReactiveProperty(0);

        private readonly IntReactiveProperty _preGetCoinKeyCount = new IntReactiveProperty(0);

        public IObservable<int> PreGetCoinKeyCountAsObservable => _preGetCoinKeyCount;

        /// <summary>
        /// Keys go into a HashSet, so a key applied twice is stored once. The pending list is not
        /// cleared here, and the set reaches PlayerPrefs only when Saving runs.
        /// </summary>
        public void ApplyGotCoin()
        {
            _preGetCoinKeys.ForEach(key => { _coinData.GotCoinKey.Add(key); });

            PlayerPrefs.SetInt(SavePreKey, PreGetCoinCountProperty.Value);
            PlayerPrefs.Save();
        }

        public void ResetPreGetCoin()
        {
            PreGetCoinCountProperty.SetValueAndForceNotify(0);
            _preGetCoinKeys.Clear();
            _preGetCoinKeyCount.SetValueAndForceNotify(_preGetCoinKeys.Count);

            PlayerPrefs.DeleteKey(SavePreKey);
            PlayerPrefs.Save();
        }

        /// <summary>
        /// count is added to the pending total separately from the key. For example, two calls with
        /// counts 1 and 5 give a key count of 2 and a total of 6.
        /// </summary>
        public void PreGetCoin(string key, int count)
        {
            _preGetCoinKeys.Add(key);
            _preGetCoinKeyCount.SetValueAndForceNotify(_preGetCoinKeys.Count);
            PreGetCoinCountProperty.SetValueAndForceNotify(PreGetCoinCountProperty.Value + count);
        }

        public bool IsGot(string key) => _coinData.GotCoinKey.Contains(key);

        protected override IObservable<Unit> Saving(Action<BinaryWriter> action)
        {
            return Observable.Create<Unit>(observer =>
            {
                var text = JsonUtility.ToJson(_coinData);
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
                if (!PlayerPrefs.HasKey(SaveKey))
                {
                    observer.OnNext(Unit.Default);
                    observer.OnCompleted();
                    return Disposable.Empty;
                }

                // The pending total is restored only when the main record also exists, because the
                // check above returns first.
                if (PlayerPrefs.HasKey(SavePreKey))
                {
                    PreGetCoinCountProperty.Value = PlayerPrefs.GetInt(SavePreKey);
                }

                var loadText = PlayerPrefs.GetString(SaveKey);
                JsonUtility.FromJsonOverwrite(loadText, _coinData);

                observer.OnNext(Unit.Default);
                observer.OnCompleted();
                return Disposable.Empty;
            });
        }

        [Serializable]
        private class StageCoinData : ISerializationCallbackReceiver
        {
            /// <summary>
            /// JsonUtility cannot serialize a HashSet, so the set is mirrored through _list in the
            /// callbacks below.
            /// </summary>
            public HashSet<string> GotCoinKey = new HashSet<string>();

            [SerializeField] private List<string> _list = new List<string>();

            public void OnBeforeSerialize()
            {
                _list = GotCoinKey.ToList();
            }

            public void OnAfterDeserialize()
            {
                GotCoinKey = new HashSet<string>(_list);
            }
        }
    }
}
