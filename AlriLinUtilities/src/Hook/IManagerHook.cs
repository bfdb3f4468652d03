namespace AlriLin.Hook
{
    /// <summary>
    /// Called once with the new manager whose hierarchy holds the hook.
    /// </summary>
    public interface IManagerHook
    {
        void Hook(object manager);
    }
}
