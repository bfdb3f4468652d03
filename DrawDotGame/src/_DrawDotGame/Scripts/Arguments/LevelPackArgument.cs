/*
 * Converts between level numbers and fixed-size packs of UnlockManager.LEVELS_PER_PACK levels.
 * Either a pack number or a level number yields the pack's first and last level, with the final
 * pack cut short at the last level. GetPackInLevels lists those levels.
 */
using System.Collections.Generic;
using System.Linq;
using _DrawDotGame.Scripts.Manager;
using UnityEngine;

namespace _DrawDotGame.Scripts.Arguments
{
    public class LevelPackArgument
    {
        public int PackNumber;
        public int StartLevel;
        public int EndLevel;

        /// <summary>
        /// Leaves every field at zero, so GetPackInLevels returns the single level 0 unless the
        /// fields are set afterwards.
        /// </summary>
        public LevelPackArgument()
        {
            
        }

        public LevelPackArgument(int packNumber, int lastPackNumber, int lastLevelNumber)
        {
            this.PackNumber = packNumber;
            this.StartLevel = 1 + (packNumber - 1) * UnlockManager.LEVELS_PER_PACK;
            // With 25 levels and 3 packs, pack 3 runs from 21 to 25 and pack 2 from 11 to 20.
            this.EndLevel = packNumber == lastPackNumber ? lastLevelNumber : packNumber * UnlockManager.LEVELS_PER_PACK;
        }

        public LevelPackArgument(int levelNumber, int lastLevelNumber)
        {
            // Packs hold ten levels each: level 10 gives pack 1, level 11 gives pack 2.
            this.PackNumber = (levelNumber - 1) / UnlockManager.LEVELS_PER_PACK + 1;
            this.StartLevel = 1 + (this.PackNumber - 1) * UnlockManager.LEVELS_PER_PACK;
            // Packs are counted by rounding up: 25 levels gives 2.5, which becomes 3 packs.
            var lastPackNumber = Mathf.CeilToInt(lastLevelNumber / (float)UnlockManager.LEVELS_PER_PACK);
            this.EndLevel = this.PackNumber == lastPackNumber ? lastLevelNumber : this.PackNumber * UnlockManager.LEVELS_PER_PACK;
        }

        public List<int> GetPackInLevels()
        {
            // The count End − Start + 1 includes both ends, so 21..25 gives five levels.
            return Enumerable.Range(this.StartLevel, this.EndLevel - this.StartLevel + 1).ToList();
        }
    }
}
