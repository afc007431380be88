// Stand-in for the desktop Eto platform that the CAD host gives its panels and dialogs: a headless
// platform. Each handler keeps its control's state (text, rows, selection, open windows) and raises
// the widget's events when that state changes, as the user's typing, picking and clicking would.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using Eto;
using Eto.Drawing;
using Eto.Forms;

namespace Rhino.UI
{
    class HeadlessPlatform : Platform
    {
        public override string ID => "Headless";
        public override bool IsDesktop => true;

        /// <summary>Windows shown and not yet closed, oldest first.</summary>
        public static readonly List<Window> OpenWindows = new List<Window>();
        /// <summary>Work posted to the UI thread (AsyncInvoke, InvokeOnUiThread), run when the command line is idle.</summary>
        public static readonly ConcurrentQueue<Action> Pending = new ConcurrentQueue<Action>();

        HeadlessPlatform()
        {
            foreach (var type in new[] {
                typeof(Application.IHandler), typeof(Panel.IHandler), typeof(Label.IHandler),
                typeof(TextArea.IHandler), typeof(SearchBox.IHandler), typeof(Button.IHandler), typeof(TableLayout.IHandler),
                typeof(GridView.IHandler), typeof(TreeGridView.IHandler), typeof(GridColumn.IHandler),
                typeof(ImageTextCell.IHandler), typeof(TextBoxCell.IHandler), typeof(CustomCell.IHandler),
                typeof(Drawable.IHandler), typeof(ContextMenu.IHandler), typeof(ButtonMenuItem.IHandler), typeof(SeparatorMenuItem.IHandler),
                typeof(Dialog.IHandler), typeof(Form.IHandler), typeof(SelectFolderDialog.IHandler), typeof(Bitmap.IHandler),
                typeof(SystemColors.IHandler) })
                Add(type, () => new HeadlessHandler(type).GetTransparentProxy());
        }

        /// <summary>Sets the platform up once, as the host does before it loads a plug-in.</summary>
        public static void Start()
        {
            if (Application.Instance == null)
                new Application(new HeadlessPlatform());
        }

        /// <summary>Runs the work posted to the UI thread so far.</summary>
        public static void RunPending()
        {
            while (Pending.TryDequeue(out var action))
                action();
        }
    }

    /// <summary>
    /// One control's handler: every property keeps the value last set, and the members below with
    /// behaviour raise the widget's callbacks.
    /// </summary>
    class HeadlessHandler : RealProxy
    {
        readonly Dictionary<string, object> m_state = new Dictionary<string, object>();

        public HeadlessHandler(Type handlerType) : base(handlerType)
        {
            // Controls and menu items start enabled and visible, as on every platform.
            m_state["Enabled"] = true;
            m_state["Visible"] = true;
        }

        Widget Widget => Get<Widget>("Widget");
        object Callback => ((ICallbackSource)Widget).Callback;
        T Get<T>(string name) => m_state.TryGetValue(name, out var value) ? (T)value : default(T);

        public override IMessage Invoke(IMessage msg)
        {
            var call = (IMethodCallMessage)msg;
            var method = (MethodInfo)call.MethodBase;
            var result = Call(method.Name, call.Args);
            if (result == null && method.ReturnType.IsValueType && method.ReturnType != typeof(void))
                result = Activator.CreateInstance(method.ReturnType);
            return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
        }

        object Call(string name, object[] args)
        {
            switch (name)
            {
                case "set_Text":
                    if (Get<string>("Text") != (string)args[0])
                    {
                        m_state["Text"] = args[0];
                        (Callback as TextControl.ICallback)?.OnTextChanged((TextControl)Widget, EventArgs.Empty);
                    }
                    return null;
                case "get_SelectedRows":
                    return Rows.ToArray();
                case "set_SelectedRows":
                    Select((IEnumerable<int>)args[0] ?? Enumerable.Empty<int>());
                    return null;
                case "SelectRow":
                    Select(Rows.Union(new[] { (int)args[0] }));
                    return null;
                case "UnselectRow":
                    Select(Rows.Except(new[] { (int)args[0] }));
                    return null;
                case "UnselectAll":
                    Select(Enumerable.Empty<int>());
                    return null;
                case "set_DataStore" when Widget is GridView:
                    // Rows are picked by position, so a new or changed list drops the selection.
                    if (Get<object>("DataStore") is INotifyCollectionChanged old)
                        old.CollectionChanged -= OnRowsChanged;
                    if ((m_state["DataStore"] = args[0]) is INotifyCollectionChanged rows)
                        rows.CollectionChanged += OnRowsChanged;
                    Select(Enumerable.Empty<int>());
                    return null;
                case "set_DataStore" when Widget is TreeGridView:
                    // A new tree drops the selection, as a new list does in a grid.
                    m_state["DataStore"] = args[0];
                    m_state["SelectedItem"] = null;
                    return null;
                case "get_SelectedItems":
                    if (Widget is TreeGridView)
                        return Get<object>("SelectedItem") == null ? new object[0] : new[] { Get<object>("SelectedItem") };
                    var items = Get<IEnumerable<object>>("DataStore")?.ToList() ?? new List<object>();
                    return Rows.Where(r => r < items.Count).Select(r => items[r]).ToArray();
                case "set_SelectedItem":
                    if (Get<object>("SelectedItem") != args[0])
                    {
                        m_state["SelectedItem"] = args[0];
                        ((TreeGridView.ICallback)Callback).OnSelectedItemChanged((TreeGridView)Widget, EventArgs.Empty);
                    }
                    return null;
                case "GetCellAt":
                    return CellAt((PointF)args[0]);
                case "Create" when args.Length == 3 && args[0] is int:
                    m_state["Size"] = new Size((int)args[0], (int)args[1]);
                    return null;
                case "ShowModal":
                    HeadlessPlatform.OpenWindows.Add((Window)Widget);
                    ((Window.ICallback)Callback).OnLoadComplete((Window)Widget, EventArgs.Empty);
                    return null;
                case "Close":
                    var closing = new System.ComponentModel.CancelEventArgs();
                    ((Window.ICallback)Callback).OnClosing((Window)Widget, closing);
                    if (!closing.Cancel && HeadlessPlatform.OpenWindows.Remove((Window)Widget))
                        ((Window.ICallback)Callback).OnClosed((Window)Widget, EventArgs.Empty);
                    return null;
                case "ShowDialog":
                    // A folder dialog takes the next line of the command line as its answer.
                    var answer = Rhino.Runtime.CommandLine.ReadLine(Get<string>("Title") ?? "Folder");
                    if (string.IsNullOrWhiteSpace(answer))
                        return DialogResult.Cancel;
                    m_state["Directory"] = answer.Trim().Trim('"');
                    return DialogResult.Ok;
                case "AsyncInvoke":
                    HeadlessPlatform.Pending.Enqueue((Action)args[0]);
                    return null;
                case "Invoke":
                    ((Action)args[0])();
                    return null;
            }
            if (name.StartsWith("set_"))
                m_state[name.Substring(4)] = args[args.Length - 1];
            else if (name.StartsWith("get_"))
                return Get<object>(name.Substring(4));
            return null;
        }

        void OnRowsChanged(object sender, NotifyCollectionChangedEventArgs e) => Select(Enumerable.Empty<int>());

        IEnumerable<int> Rows => Get<IEnumerable<int>>("Rows") ?? Enumerable.Empty<int>();

        /// <summary>Replaces the grid's selection; a change raises SelectionChanged.</summary>
        void Select(IEnumerable<int> rows)
        {
            var list = rows.Distinct().OrderBy(r => r).ToArray();
            if (list.SequenceEqual(Rows))
                return;
            m_state["Rows"] = list;
            ((Grid.ICallback)Callback).OnSelectionChanged((Grid)Widget, EventArgs.Empty);
        }

        /// <summary>The grid is laid out one line per row, the header first when shown; Y counts lines.</summary>
        GridCell CellAt(PointF location)
        {
            var grid = (GridView)Widget;
            int line = (int)location.Y - (grid.ShowHeader ? 1 : 0);
            var items = grid.DataStore?.ToList() ?? new List<object>();
            var column = grid.Columns.FirstOrDefault();
            if (line < 0)
                return new GridCell(column, 0, -1, GridCellType.ColumnHeader, null);
            if (line < items.Count)
                return new GridCell(column, 0, line, GridCellType.Data, items[line]);
            return new GridCell(null, -1, -1, GridCellType.None, null);
        }
    }
}
