/*
 * Editor-created asset that holds a list of entries, each a list of coin key strings. Its
 * StageCoinData is a separate type from the private one inside StageCoinRecord.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace _DrawDotGame.Scripts.ScriptableObjects
{
    [CreateAssetMenu(menuName = "ScriptableObject/LevelCoinKeysTable", fileName = "LevelCoinKeysTable")]
    public class LevelCoinKeysTable : ScriptableObject
    {
        public List<StageCoinData> StageCoinDatas = new List<StageCoinData>();
    }

    [Serializable]
    public class StageCoinData
    {
        public List<string> CoinKeys = new List<string>();
    }
}
