// Stand-in for the JALRERA analytics SDK (JALRERA.Manager.Analytics): it records what it is told and sends nothing.
using System.Collections.Generic;
using UnityEngine;

namespace JALRERA.Manager.Analytics
{
    public class KpiManager : MonoBehaviour
    {
        public StageRecord StageRecord { get; } = new StageRecord();

        private void Awake() => DontDestroyOnLoad(gameObject);
    }

    public class StageRecord
    {
        public List<int> Levels { get; } = new List<int>();

        public void LevelUp(int level) => Levels.Add(level);
    }
}
