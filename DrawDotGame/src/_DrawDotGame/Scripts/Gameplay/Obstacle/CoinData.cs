/*
 * Serializable settings for one coin: its record key and how many coins it is worth.
 */
using System;
using UnityEngine;

namespace _DrawDotGame.Scripts.Gameplay.Obstacle {
  [Serializable]
  public class CoinData {
    public string UniqueKey = "StageNo: Num:";
    [Range(0, 1000)]
    public int Count = 1;
  }
}
