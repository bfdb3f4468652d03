/*
 * Holds the player's coin balance as a reactive property saved to one PlayerPrefs integer,
 * starting at 50 when nothing is saved. Saving and loading ignore the base record's binary reader
 * and writer and complete synchronously.
 */
using System;
using System.IO;
using AlriLin.Semantic;
using UniRx;
using UnityEngine;

namespace _DrawDotGame.Scripts.Saving
{
    public class CoinRecord : ActiveRecord<CoinRecord>
    {
        private const string PPK_COINS = "SGLIB_COINS";
        private const int INITIAL_COINS = 50;

        public readonly IntReactiveProperty CoinCount = new IntReactiveProperty();

        public IObservable<Unit> UpdateCoinCountAsObservable(int value)
        {
            // Adds `value` to the balance, so a negative value spends coins. It notifies
            // subscribers even when the total is unchanged, then saves.
            CoinCount.SetValueAndForceNotify(CoinCount.Value + value);

            return SaveAsObservable();
        }

        protected override IObservable<Unit> Saving(Action<BinaryWriter> action)
        {
            PlayerPrefs.SetInt(PPK_COINS, CoinCount.Value);
            // Writes PlayerPrefs to disk immediately rather than waiting for the application to
            // quit.
            PlayerPrefs.Save();
            return Observable.ReturnUnit();
        }

        protected override IObservable<Unit> Loading(Action<BinaryReader> action)
        {
            CoinCount.SetValueAndForceNotify(PlayerPrefs.HasKey(PPK_COINS) ? PlayerPrefs.GetInt(PPK_COINS) : INITIAL_COINS);
            return Observable.ReturnUnit();
        }
    }
}
