// Stand-in for the menu library's pool: the menus a script owns, processed once a frame.
// Process applies queued FrontendInput presses and prints each visible menu that changed
// (one `Menu: ` line per change, see NativeMenu.Render).
using System;
using System.Collections.Generic;
using System.Linq;
using LemonUI.Menus;

namespace LemonUI
{
    public class ObjectPool
    {
        private readonly List<NativeMenu> menus = new List<NativeMenu>();

        public void Add(NativeMenu menu)
        {
            if (!menus.Contains(menu)) menus.Add(menu);
        }

        public void Remove(NativeMenu menu) => menus.Remove(menu);

        public bool AreAnyVisible => menus.Any(m => m.Visible);

        public void Process()
        {
            Print();
            var queue = FrontendInput.Queue;
            if (!AreAnyVisible)
            {
                // Nothing here to drive: a press this pool has already passed over is stale.
                queue.RemoveAll(p => !p.SeenBy.Add(this));
                return;
            }
            while (queue.Count > 0)
            {
                NativeMenu current = menus.Where(m => m.Visible).OrderBy(m => m.OpenedAt).LastOrDefault();
                if (current == null) break;
                string action = queue[0].Action;
                queue.RemoveAt(0);
                current.Press(action);
                Print();
            }
            Print();
        }

        /// <summary>Hides every menu. Closed handlers that reopen a parent are followed until all are hidden.</summary>
        public void HideAll()
        {
            for (int round = 0; round <= menus.Count && AreAnyVisible; round++)
            {
                foreach (NativeMenu menu in menus.Where(m => m.Visible).ToList()) menu.Visible = false;
            }
        }

        /// <summary>Forgets what was printed, so each visible menu prints again at the next Process.</summary>
        public void RefreshAll()
        {
            foreach (NativeMenu menu in menus) menu.Printed = null;
        }

        private void Print()
        {
            List<NativeMenu> closed = menus.Where(m => !m.Visible && m.Printed != null).ToList();
            foreach (NativeMenu menu in closed) menu.Printed = null;
            if (closed.Count > 0 && !AreAnyVisible)
            {
                Console.WriteLine("Menu: closed " + string.Join(", ", closed.Select(m => NativeMenu.Plain(m.Title))));
            }
            foreach (NativeMenu menu in menus.Where(m => m.Visible).OrderBy(m => m.OpenedAt))
            {
                string text = menu.Render();
                if (text == menu.Printed) continue;
                menu.Printed = text;
                Console.WriteLine("Menu: " + text);
            }
        }
    }
}
