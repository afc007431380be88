// Stand-in for the CAD host's SDK: its dockable panels (Rhino.UI.Panels) and main window. A panel
// registered per document gets one instance for each document, one registered once a single
// instance; opening calls the panel's PanelShown, closing its PanelHidden, and a closing document
// PanelClosing, as the host's panel menu and docking bar do.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Eto.Forms;
using Rhino.PlugIns;

namespace Rhino.UI
{
    public enum PanelType { PerDoc, System }

    public enum ShowPanelReason { Show, Hide }

    public interface IPanel
    {
        void PanelShown(uint documentSerialNumber, ShowPanelReason reason);
        void PanelHidden(uint documentSerialNumber, ShowPanelReason reason);
        void PanelClosing(uint documentSerialNumber, bool onCloseDocument);
    }

    public static class RhinoEtoApp
    {
        static Form s_main;
        /// <summary>The host's own window, owner of the plug-ins' dialogs.</summary>
        public static Window MainWindow => s_main ?? (s_main = new Form { Title = "Host" });
    }

    public static class Panels
    {
        class Registration
        {
            public Type Type;
            public string Caption;
            public PanelType PanelType;
            public readonly Dictionary<uint, Panel> Instances = new Dictionary<uint, Panel>();
            public readonly HashSet<uint> Visible = new HashSet<uint>();
        }

        static readonly List<Registration> s_panels = new List<Registration>();

        static Panels()
        {
            RhinoDoc.CloseDocument += (sender, e) => CloseDocument(e.Document);
        }

        public static string EtoPanelStyleName => "Rhino.Panel";

        public static void RegisterPanel(PlugIn plugIn, Type panelType, string caption, Assembly iconAssembly, string iconResourceId, PanelType panelStyle)
        {
            // The host reads the tab icon now: a missing resource fails the registration.
            using (var icon = iconAssembly.GetManifestResourceStream(iconResourceId))
                if (icon == null)
                    throw new FileNotFoundException("No embedded resource " + iconResourceId);
            s_panels.RemoveAll(r => r.Type.GUID == panelType.GUID);
            s_panels.Add(new Registration { Type = panelType, Caption = caption, PanelType = panelStyle });
        }

        static Registration Find(Guid panelId) => s_panels.FirstOrDefault(r => r.Type.GUID == panelId);

        /// <summary>The key of the panel's instance: the document for per-document panels, 0 for the rest.</summary>
        static uint Key(Registration r) => r.PanelType == PanelType.PerDoc ? RhinoDoc.ActiveDoc.RuntimeSerialNumber : 0;

        public static bool IsPanelVisible(Guid panelId)
        {
            var r = Find(panelId);
            return r != null && r.Visible.Contains(Key(r));
        }

        public static void OpenPanel(Guid panelId)
        {
            var r = Find(panelId) ?? throw new ArgumentException("No panel registered with id " + panelId);
            var key = Key(r);
            if (!r.Instances.TryGetValue(key, out var panel))
                r.Instances[key] = panel = Create(r, RhinoDoc.ActiveDoc);
            if (r.Visible.Add(key))
                (panel as IPanel)?.PanelShown(RhinoDoc.ActiveDoc.RuntimeSerialNumber, ShowPanelReason.Show);
        }

        public static void ClosePanel(Guid panelId)
        {
            var r = Find(panelId);
            if (r != null && r.Visible.Remove(Key(r)))
                (r.Instances[Key(r)] as IPanel)?.PanelHidden(RhinoDoc.ActiveDoc.RuntimeSerialNumber, ShowPanelReason.Hide);
        }

        /// <summary>The document is closing: its panels are told, and dropped.</summary>
        static void CloseDocument(RhinoDoc doc)
        {
            foreach (var r in s_panels.Where(r => r.PanelType == PanelType.PerDoc && r.Instances.ContainsKey(doc.RuntimeSerialNumber)))
            {
                (r.Instances[doc.RuntimeSerialNumber] as IPanel)?.PanelClosing(doc.RuntimeSerialNumber, true);
                r.Instances.Remove(doc.RuntimeSerialNumber);
                r.Visible.Remove(doc.RuntimeSerialNumber);
            }
        }

        /// <summary>A panel is made with the document, its serial number, or nothing, whichever it
        /// takes; a panel registered once is made with nothing when it can be.</summary>
        static Panel Create(Registration r, RhinoDoc doc)
        {
            var type = r.Type;
            if (r.PanelType == PanelType.System && type.GetConstructor(Type.EmptyTypes) != null)
                return (Panel)Activator.CreateInstance(type);
            if (type.GetConstructor(new[] { typeof(RhinoDoc) }) != null)
                return (Panel)Activator.CreateInstance(type, doc);
            if (type.GetConstructor(new[] { typeof(uint) }) != null)
                return (Panel)Activator.CreateInstance(type, doc.RuntimeSerialNumber);
            return (Panel)Activator.CreateInstance(type);
        }

        internal static Guid? IdFromCaption(string caption) =>
            s_panels.FirstOrDefault(r => string.Equals(r.Caption, caption, StringComparison.OrdinalIgnoreCase))?.Type.GUID;

        /// <summary>The panels open now, with their captions.</summary>
        internal static IEnumerable<KeyValuePair<string, Panel>> Open() =>
            s_panels.Where(r => r.Visible.Contains(Key(r))).Select(r => new KeyValuePair<string, Panel>(r.Caption, r.Instances[Key(r)]));
    }
}
