/*
 * Editor-created asset that holds a list of ImagePattern entries, each made of three unsigned
 * indices. ImagePatternList returns the serialized list itself, so changing that list changes the
 * asset's data.
 */
using System.Collections.Generic;
using UnityEngine;

namespace _DrawDotGame.Scripts.ScriptableObjects
{
    [CreateAssetMenu(menuName = "ScriptableObject/TutorialTable", fileName = "TutorialTable")]
    public class TutorialTable : ScriptableObject
    {
        [SerializeField] private List<ImagePattern> _imagePatternList;

        public List<ImagePattern> ImagePatternList => _imagePatternList;
        
        [System.Serializable]
        public struct ImagePattern
        {
            public uint StageIndex;
            public uint GoodIndex;
            public uint BadIndex;
        }
    }
}
