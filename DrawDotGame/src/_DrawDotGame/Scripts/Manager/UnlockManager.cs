/*
 * Decides which level packs and levels are playable, based on stars recorded by `LevelManager`. A
 * pack of ten levels is unlocked from the start if its first level is 1 or 11; otherwise it needs
 * 24 total stars for each pack before it.
 */
using System.Linq;
using _DrawDotGame.Scripts.Arguments;
using _DrawDotGame.Scripts.LevelEditor;
using UnityEngine;

namespace _DrawDotGame.Scripts.Manager
{
    public static class UnlockManager
    {
        private const int REQUIRED_STARS_PER_PACK = 24;

        public const int LEVELS_PER_PACK = 10;

        private static readonly int[] DEFAULT_UNLOCKED_LEVELS = new []
        {
            1,
            11,
        };

        public static bool IsUnlockedPack(int packNumber)
        {
            // pack 1 (Lv.1 - Lv.10)
            // pack 2 (Lv.11 - Lv.20)

            // Lv.1　and Lv.11 is first level of pack 
            var startLevelNumber = 1 + (packNumber - 1) * LEVELS_PER_PACK;
                
            // For example, pack 3 starts at level 21, which is not unlocked by default, so it
            // needs (3 - 1) * 24 = 48 total stars.
            return DEFAULT_UNLOCKED_LEVELS.Contains(startLevelNumber) || HasRequiredStarsInPack(packNumber);
        }

        public static bool IsUnlockedLevel(LevelPackArgument levelPackArgument, int level)
        {
            // A level opens if it is the start level of an unlocked pack, if it is already
            // cleared, or if the level before it is cleared.
            return (IsUnlockedPack(levelPackArgument.PackNumber) && levelPackArgument.StartLevel == level) ||
                   LevelManager.IsLevelCleared(level) || LevelManager.IsLevelCleared(level - 1);
        }

        private static bool HasRequiredStarsInPack(int packNumber)
        {
            var requiredStars = (packNumber - 1) * REQUIRED_STARS_PER_PACK;
            return requiredStars <= LevelManager.GetTotalStarsCount();
        }
    }
}
