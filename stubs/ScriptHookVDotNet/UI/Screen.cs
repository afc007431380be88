// Stand-in for the game's script host API: GTA.UI notifications, help text and screen fades.
// Each notification prints as one line; help text prints when the text shown changes (see ScriptHost).
namespace GTA.UI
{
    public static class Notification
    {
        static int next;

        public static int Show(string message, bool blinking = false)
        {
            ScriptHost.Print("Notification: " + message);
            return ++next;
        }
    }

    public static class Screen
    {
        public static bool IsFadedOut => World.State.FadedOut;
        public static bool IsFadedIn => !World.State.FadedOut;

        /// <summary>A fade takes its time in game time.</summary>
        public static void FadeOut(int time) { World.Advance(time); World.State.FadedOut = true; }
        public static void FadeIn(int time) { World.Advance(time); World.State.FadedOut = false; }

        /// <summary>Help text for this frame only.</summary>
        public static void ShowHelpTextThisFrame(string text, bool beep = true) => World.State.HelpThisFrame = text;
    }
}
