// Stand-in for the menu library's frontend controls (the pad/keyboard buttons that drive menus).
// The host calls FrontendInput.Press(action) for each player input line, action one of
// up, down, left, right, accept, back. Presses are queued; the next ObjectPool.Process() of a pool
// that has a visible menu applies them, in order, to that pool's current menu (the visible menu
// opened last). A press that no pool could use by the time every processed pool has seen it
// twice is dropped, so it never reaches a menu opened later.
using System.Collections.Generic;

namespace LemonUI
{
    public static class FrontendInput
    {
        internal class Pending
        {
            public string Action;
            public HashSet<ObjectPool> SeenBy = new HashSet<ObjectPool>();
        }

        internal static readonly List<Pending> Queue = new List<Pending>();

        public static void Press(string action)
        {
            Queue.Add(new Pending { Action = action.Trim().ToLowerInvariant() });
        }
    }
}
