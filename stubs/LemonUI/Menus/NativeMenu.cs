// Stand-in for the menu library's menu: a titled list of items with a current item, shown while Visible.
// Printed by its ObjectPool as one line:
//   Title - Subtitle: > Current [AltTitle] | Toggle [x] | List <value> | Item (disabled) -- description of the current item
// Text formatting codes (~g~ and the like) are left out of the printed line.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace LemonUI.Menus
{
    /// <summary>
    /// Keeps menu state without drawing anything, unlike the library, which draws menus on screen.
    /// Visible stamps each opening with a rising counter so that ObjectPool can drive the menu
    /// opened last. Press applies one frontend action to the current item, with up and down
    /// wrapping round the ends. Render turns the menu into text, which the pool compares with
    /// Printed so that it prints only changes.
    /// </summary>
    public class ItemActivatedArgs : EventArgs
    {
        public ItemActivatedArgs(NativeItem item) { Item = item; }
        public NativeItem Item { get; }
    }

    public class NativeMenu
    {
        private static long openCount;
        private readonly List<NativeItem> items = new List<NativeItem>();
        private bool visible;
        private int selectedIndex = -1;

        internal long OpenedAt;
        internal string Printed;

        public NativeMenu(string title, string subtitle)
        {
            Title = title;
            Subtitle = subtitle;
        }

        public string Title { get; set; }
        public string Subtitle { get; set; }
        public bool UseMouse { get; set; } = true;

        /// <summary>Raised when the menu is about to show (Visible set true).</summary>
        public event EventHandler Opening;
        /// <summary>Raised after the menu is hidden, whether by back or by Visible set false.</summary>
        public event EventHandler Closed;
        public event EventHandler<ItemActivatedArgs> ItemActivated;

        public bool Visible
        {
            get => visible;
            set
            {
                if (value == visible) return;
                if (value)
                {
                    Opening?.Invoke(this, EventArgs.Empty);
                    visible = true;
                    OpenedAt = ++openCount;
                }
                else
                {
                    visible = false;
                    Closed?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public int SelectedIndex
        {
            get => selectedIndex;
            set
            {
                if (value < 0 || value >= items.Count) throw new ArgumentOutOfRangeException(nameof(value));
                selectedIndex = value;
            }
        }

        public void Add(NativeItem item)
        {
            if (items.Contains(item)) throw new InvalidOperationException("The item is already in this menu.");
            items.Add(item);
            if (selectedIndex < 0) selectedIndex = 0;
        }

        public void Remove(NativeItem item)
        {
            int index = items.IndexOf(item);
            if (index < 0) return;
            items.RemoveAt(index);
            if (index < selectedIndex || selectedIndex >= items.Count) selectedIndex--;
            if (selectedIndex < 0 && items.Count > 0) selectedIndex = 0;
        }

        /// <summary>Applies one frontend press (up, down, left, right, accept, back).</summary>
        internal void Press(string action)
        {
            NativeItem current = selectedIndex >= 0 && selectedIndex < items.Count ? items[selectedIndex] : null;
            switch (action)
            {
                case "up":
                case "down":
                    if (items.Count == 0) return;
                    int step = action == "up" ? -1 : 1;
                    selectedIndex = (selectedIndex + step + items.Count) % items.Count;
                    items[selectedIndex].OnSelected();
                    break;
                case "left":
                case "right":
                    if (current != null && current.Enabled) current.OnSideways(action == "left" ? -1 : 1);
                    break;
                case "accept":
                    if (current == null || !current.Enabled) return;
                    current.OnAccepted();
                    ItemActivated?.Invoke(this, new ItemActivatedArgs(current));
                    break;
                case "back":
                    Visible = false;
                    break;
                default:
                    throw new ArgumentException("Unknown frontend action: " + action);
            }
        }

        internal string Render()
        {
            string head = Plain(Title);
            string sub = Plain(Subtitle);
            if (sub != "") head = head == "" ? sub : head + " - " + sub;
            var parts = new List<string>();
            for (int i = 0; i < items.Count; i++)
            {
                parts.Add((i == selectedIndex ? "> " : "") + items[i].Render());
            }
            string text = head + ": " + (parts.Count == 0 ? "(no items)" : string.Join(" | ", parts));
            if (selectedIndex >= 0 && selectedIndex < items.Count)
            {
                string description = Plain(items[selectedIndex].Description);
                if (description != "") text += " -- " + description;
            }
            return text;
        }

        internal static string Plain(string text)
        {
            return text == null ? "" : Regex.Replace(text, @"~[^~\s]*~", "").Trim();
        }
    }
}
