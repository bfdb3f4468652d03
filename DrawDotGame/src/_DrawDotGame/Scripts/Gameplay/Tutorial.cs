/*
 * Serializable settings naming which levels show tutorial images: an enable flag plus standard and
 * expanded inclusive level ranges.
 */
using System;
using System.Linq;

namespace _DrawDotGame.Scripts.Gameplay {
  [Serializable]
  public class TutorialLevels {
    public int Min;
    public int Max;

    public TutorialLevels(int min, int max) {
      Min = min;
      Max = max;
    }

    /// <summary>
    /// Inclusive range: Min 3 and Max 5 give 3, 4, 5. Max equal to Min minus 1 gives none, and
    /// anything lower throws.
    /// </summary>
    public System.Collections.Generic.IEnumerable<int> Levels => Enumerable.Range(Min, Max - Min + 1);
  }

  [Serializable]
  public class TutorialImageSetSettings {
    public bool IsEnable;
    public TutorialLevels StandardLevels;
    public TutorialLevels ExpandLevels;

    public TutorialImageSetSettings(bool isEnable, TutorialLevels standardLevels, TutorialLevels expandLevels) {
      IsEnable = isEnable;
      StandardLevels = standardLevels;
      ExpandLevels = expandLevels;
    }
  }
}
