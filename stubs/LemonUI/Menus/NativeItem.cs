// Stand-in for the menu library's items: a plain item, a checkbox and a list of values.
// Events follow the frontend: Selected when the cursor moves onto the item, Activated on accept,
// CheckboxChanged when accept toggles a checkbox, ItemChanged when left/right moves a list.
using System;
using System.Collections.Generic;

namespace LemonUI.Menus
{
    public class NativeItem
    {
        public NativeItem(string title) : this(title, "") { }

        public NativeItem(string title, string description)
        {
            Title = title;
            Description = description;
        }

        public string Title { get; set; }
        public string Description { get; set; }
        public string AltTitle { get; set; } = "";
        public bool Enabled { get; set; } = true;

        public event EventHandler Selected;
        public event EventHandler Activated;

        internal void OnSelected() => Selected?.Invoke(this, EventArgs.Empty);

        internal virtual void OnAccepted() => Activated?.Invoke(this, EventArgs.Empty);

        internal virtual void OnSideways(int step) { }

        /// <summary>What follows the title in the printed line: a checkbox's state or a list's value.</summary>
        internal virtual string State => "";

        internal string Render()
        {
            string text = NativeMenu.Plain(Title) + State;
            string alt = NativeMenu.Plain(AltTitle);
            if (alt != "") text += " [" + alt + "]";
            return Enabled ? text : text + " (disabled)";
        }
    }

    public class NativeCheckboxItem : NativeItem
    {
        public NativeCheckboxItem(string title, string description, bool check) : base(title, description)
        {
            Checked = check;
        }

        public bool Checked { get; set; }

        public event EventHandler CheckboxChanged;

        internal override void OnAccepted()
        {
            Checked = !Checked;
            CheckboxChanged?.Invoke(this, EventArgs.Empty);
            base.OnAccepted();
        }

        internal override string State => Checked ? " [x]" : " [ ]";
    }

    public abstract class NativeListItem : NativeItem
    {
        protected NativeListItem(string title, string description) : base(title, description) { }
    }

    public class ItemChangedEventArgs<T> : EventArgs
    {
        public ItemChangedEventArgs(T obj, int index) { Object = obj; Index = index; }
        public T Object { get; }
        public int Index { get; }
    }

    public class NativeListItem<T> : NativeListItem
    {
        private readonly List<T> values;
        private int selectedIndex;

        public NativeListItem(string title, string description, params T[] items) : base(title, description)
        {
            values = new List<T>(items);
            selectedIndex = values.Count > 0 ? 0 : -1;
        }

        public event EventHandler<ItemChangedEventArgs<T>> ItemChanged;

        public int SelectedIndex
        {
            get => selectedIndex;
            set
            {
                if (value < 0 || value >= values.Count) throw new ArgumentOutOfRangeException(nameof(value));
                selectedIndex = value;
            }
        }

        /// <summary>The current value; setting a value the list holds moves to it, any other value is ignored.</summary>
        public T SelectedItem
        {
            get => selectedIndex < 0 ? throw new InvalidOperationException("The list is empty.") : values[selectedIndex];
            set
            {
                int index = values.IndexOf(value);
                if (index >= 0) selectedIndex = index;
            }
        }

        internal override void OnSideways(int step)
        {
            if (values.Count == 0) return;
            selectedIndex = (selectedIndex + step + values.Count) % values.Count;
            ItemChanged?.Invoke(this, new ItemChangedEventArgs<T>(values[selectedIndex], selectedIndex));
        }

        internal override string State => " <" + (selectedIndex < 0 ? "" : NativeMenu.Plain(Convert.ToString(values[selectedIndex]))) + ">";
    }
}
