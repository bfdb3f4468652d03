/// <summary>
/// Maps each SceneEnum value to its scene name by position: SceneName casts the enum to int and
/// indexes SceneNames, so both lists must keep the same order.
/// </summary>
public sealed class SceneInfo
{
    public enum SceneEnum
    {
        Home,
        Header,
        Menu,
        Store,
        LevelPack,
        LevelDetail,
        Game,
        GameEnd,
    }

    public static readonly string[] SceneNames = new string[]
    {
        "Home",
        "Header",
        "Menu",
        "Store",
        "LevelPack",
        "LevelDetail",
        "Game",
        "GameEnd",
    };

    public static string SceneName(SceneEnum sceneEnum)
    {
        return SceneNames[(int)sceneEnum];
    }
}
