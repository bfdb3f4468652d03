namespace _DrawDotGame.Scripts.Gameplay.Character
{
    public enum Type
    {
        Player,
        Mob,
        Enemy,
    }

    public enum Direction
    {
        Left,
        Right,
    }

    /// <summary>
    /// Body colours; each but White has its own sprite atlas of that name.
    /// </summary>
    public enum Color
    {
        White,
        Blue,
        Pink,
    }
}
