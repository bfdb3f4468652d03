namespace _DrawDotGame.Scripts.Gameplay.Obstacle {
  public enum RotateDirection {
    Left,
    Right
  }

  public enum LiftAnimation {
    Single,
    PingPong,
    Loop
  }

  /// <summary>
  /// An obstacle whose own settings travel in the level data as JSON.
  /// </summary>
  public interface IIndividualData {
    string JsonData { get; }
    void ApplyJson(string json);
  }
}
