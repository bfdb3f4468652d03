/*
 * Serializable level-editor record for one character; a new instance starts at the origin,
 * movable, white, facing right and of player type.
 */
using System;
using UnityEngine;
using _DrawDotGame.Scripts.Gameplay.Character;

namespace _DrawDotGame.Scripts.LevelEditor {
  [Serializable]
  public class CharacterData {
    public Vector3 position;
    public bool canMove;
    public Gameplay.Character.Color bodyColor;
    public Direction direction;
    public Gameplay.Character.Type type;

    public CharacterData() {
      position = Vector3.zero;
      canMove = true;
      bodyColor = Gameplay.Character.Color.White;
      direction = Direction.Right;
      type = Gameplay.Character.Type.Player;
    }
  }
}
