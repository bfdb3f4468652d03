// Stand-in for the TapticPlugin haptics library: there is no device here, so nothing is supported.
namespace TapticPlugin
{
    public enum ImpactFeedback { Medium, Heavy }

    public static class TapticManager
    {
        public static bool IsSupport() => false;

        public static void Impact(ImpactFeedback feedback) { }

        public static void Selection() { }
    }
}
