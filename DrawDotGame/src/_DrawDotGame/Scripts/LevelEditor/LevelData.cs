/*
 * Serializable root record for one level that groups the hint data, character list, obstacle list
 * and maximum drawing length; both lists start empty.
 */
using System;
using System.Collections.Generic;
using _DrawDotGame.Scripts.Gameplay.Obstacle;

namespace _DrawDotGame.Scripts.LevelEditor {
	[Serializable]
	public class LevelData {
		// ステージ番号
		public int levelNumber;
		// アシスト情報の主な情報
		public HintData hintData;
		// キャラクタ情報
		public List<CharacterData> listCharacterdData = new List<CharacterData>();
		// 障害情報
		public List<ObstacleData> listObstacleData = new List<ObstacleData>();
		// 描けるフィールドの長さ
		public float maxLength;
	}
}
