/*
 * Serializable hint data for a level: a visibility flag and hint lines, each with an index, a
 * color and points. The constructors start the lists empty, the index at 1 and the color gray.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace _DrawDotGame.Scripts.LevelEditor {
	[Serializable]
	public class HintData {
		public List<HintLineData> hintLines;

		public bool visible;

		public HintData() {
			this.hintLines = new List<HintLineData>();
		}
	}

	[Serializable]
	public class HintLineData {
		public int index;
		public Color color;
		public List<Vector3> linePositions;

		public HintLineData() {
			this.index = 1;
			this.color = Color.gray;
			this.linePositions = new List<Vector3>();
		}
	}
}
