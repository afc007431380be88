/*
 * A per-document panel that shows how many objects are selected in its document and a text
 * description of each. WhatPanel builds the layout and hooks or unhooks the view model's Rhino
 * events as the panel is shown, hidden or closed. The view model keeps the selected ids in a set
 * updated by selection events. It builds the description on the next idle, so a burst of events
 * yields one rebuild. Count refreshes only when Description is set.
 */
using Eto.Drawing;
using Eto.Forms;
using Rhino.Geometry;
using Rhino.UI;
using Rhino.UI.Controls;
using Rhino;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Garage.WhatPanel
{
  [Guid("2017C0EE-500A-43AE-B920-88465A7132A0")]
  public class WhatPanel : Panel, IPanel
  {
    ///<summary> Returns the panel id for this panel. </summary>
    public static Guid PanelId => typeof(WhatPanel).GUID;

    public static void Register()
    {
      var assembly = Assembly.GetExecutingAssembly();
      var resource = $"{nameof(Garage)}.Resources.Info.svg";
      // PerDoc gives each open document its own panel instance, and the constructor receives that
      // document.
      Panels.RegisterPanel(GaragePlugin.Instance, typeof(WhatPanel), "What", assembly, resource, PanelType.PerDoc);
    }

    private WhatPanelViewModel ViewModel => DataContext as WhatPanelViewModel;

    public WhatPanel(RhinoDoc doc)
    {
      // The view model subscribes to Rhino events in its own constructor, so events arrive before
      // the panel is first shown.
      DataContext = new WhatPanelViewModel(doc.RuntimeSerialNumber);

      // Layout
      var count = new Label { TextAlignment = TextAlignment.Left };
      count.TextBinding.BindDataContext((WhatPanelViewModel m) => m.Count);

      var description = new TextArea { ReadOnly = true };
      description.TextBinding.BindDataContext((WhatPanelViewModel m) => m.Description);

      var layout = new RhinoPanelTableLayout();
      layout.Rows.Add(new TableRow(count));
      // The description area takes the remaining height below the count line.
      layout.Rows.Add(new TableRow(new TableCell(description, true)) { ScaleHeight = true });
      Content = layout;
    }

    public void PanelClosing(uint documentSerialNumber, bool onCloseDocument)
    {
      // Hiding or closing drops the subscriptions and clears the ids and the text. Showing the
      // panel again resubscribes and reloads the current selection.
      ViewModel?.UnhookRhinoEvents();
    }

    public void PanelHidden(uint documentSerialNumber, ShowPanelReason reason)
    {
      ViewModel?.UnhookRhinoEvents();
    }

    public void PanelShown(uint documentSerialNumber, ShowPanelReason reason)
    {
      ViewModel?.HookRhinoEvents();
    }
  }

  class WhatPanelViewModel : ViewModel
  {
    /// <summary>
    /// Ids of the selected objects in this panel's document; the set is created lazily through
    /// SelectedObjects.
    /// </summary>
    HashSet<Guid> m_selected_objects;
    string m_description;

    /// <summary>
    /// Each stored delegate is both the subscription and a flag. Non-null means subscribed, which
    /// prevents double hooking and lets Unhook remove the same instance.
    /// </summary>
    EventHandler<Rhino.DocObjects.RhinoObjectSelectionEventArgs> m_select_objects;
    EventHandler<Rhino.DocObjects.RhinoObjectSelectionEventArgs> m_deselect_objects;
    EventHandler<Rhino.DocObjects.RhinoDeselectAllObjectsEventArgs> m_deselect_all_objects;
    EventHandler m_rhino_idle;
    EventHandler<DocumentEventArgs> m_new_document;
    EventHandler<DocumentEventArgs> m_close_document;
    public WhatPanelViewModel(uint documentSerialNumber)
    {
      DocumentSerialNumber = documentSerialNumber;
      HookRhinoEvents();
    }

    public string Count
    {
      get
      {
        // For example, a count of 1 gives "1 object selected.", while 0 or 3 give "0 objects
        // selected." or "3 objects selected.".
        int count = SelectedObjects.Count;
        return (1 == count) ? "1 object selected." : $"{count} objects selected.";
      }
    }

    public string Description
    {
      get { return m_description; }
      set
      {
        m_description = value;
        RaisePropertyChanged(nameof(Description));
        // Count has no setter of its own, so its change is announced here together with
        // Description.
        RaisePropertyChanged(nameof(Count));
      }
    }

    public uint DocumentSerialNumber { get; private set; }

    /// <summary>
    /// Looked up by serial number on each access, and null once the document is gone.
    /// </summary>
    public RhinoDoc Document => RhinoDoc.FromRuntimeSerialNumber(DocumentSerialNumber);

    HashSet<Guid> SelectedObjects => m_selected_objects ?? (m_selected_objects = new HashSet<Guid>());

    void Reset()
    {
      SelectedObjects.Clear();
      Description = null;
    }

    void Reload()
    {
      var selected_objects = SelectedObjects;
      selected_objects.Clear();

      var doc = Document;
      if (null != doc)
      {
        // Rebuilds the set from the document's current selection, excluding lights and grips, then
        // schedules a description if anything is selected.
        var objects = doc.Objects.GetSelectedObjects(false, false);
        if (objects != null)
        {
          foreach (var rhino_object in objects)
          {
            if (null != rhino_object)
              selected_objects.Add(rhino_object.Id);
          }
        }
      }

      if (0 < selected_objects.Count)
        HookRhinoIdle();
    }

    public void HookRhinoEvents()
    {
      // Each subscription is added only when its delegate field is empty, so calls from both the
      // constructor and PanelShown subscribe once.
      if (null == m_select_objects)
        RhinoDoc.SelectObjects += m_select_objects = OnSelectObjects;

      if (null == m_deselect_objects)
        RhinoDoc.DeselectObjects += m_deselect_objects = OnDeselectObjects;

      if (null == m_deselect_all_objects)
        RhinoDoc.DeselectAllObjects += m_deselect_all_objects = OnDeselectAllObjects;

      if (null == m_new_document)
        RhinoDoc.NewDocument += m_new_document = OnNewDocument;

      if (null == m_close_document)
        RhinoDoc.CloseDocument += m_close_document = OnCloseDocument;

      Reload();
    }

    public void UnhookRhinoEvents()
    {
      if (null != m_select_objects)
      {
        RhinoDoc.SelectObjects -= m_select_objects;
        m_select_objects = null;
      }

      if (null != m_deselect_objects)
      {
        RhinoDoc.DeselectObjects -= m_deselect_objects;
        m_deselect_objects = null;
      }

      if (null != m_deselect_all_objects)
      {
        RhinoDoc.DeselectAllObjects -= m_deselect_all_objects;
        m_deselect_all_objects = null;
      }

      if (null != m_new_document)
      {
        RhinoDoc.NewDocument -= m_new_document;
        m_new_document = null;
      }

      if (null != m_close_document)
      {
        RhinoDoc.CloseDocument -= m_close_document;
        m_close_document = null;
      }

      // Reset clears the ids and Description, so a hidden panel holds no stale text.
      Reset();
    }

    void OnSelectObjects(object sender, Rhino.DocObjects.RhinoObjectSelectionEventArgs args)
    {
      // Selection events come from every open document; this panel follows its own.
      if (args.Document.RuntimeSerialNumber != DocumentSerialNumber)
        return;

      var selected_objects = SelectedObjects;
      foreach (var rhino_object in args.RhinoObjects)
      {
        if (null != rhino_object)
          selected_objects.Add(rhino_object.Id);
      }

      // Only the ids change here; the text is rebuilt once on the next idle.
      HookRhinoIdle();
    }

    public void OnDeselectObjects(object sender, Rhino.DocObjects.RhinoObjectSelectionEventArgs args)
    {
      if (args.Document.RuntimeSerialNumber != DocumentSerialNumber)
        return;

      var selected_objects = SelectedObjects;
      foreach (var rhino_object in args.RhinoObjects)
      {
        if (null != rhino_object)
          selected_objects.Remove(rhino_object.Id);
      }

      HookRhinoIdle();
    }

    public void OnDeselectAllObjects(object sender, Rhino.DocObjects.RhinoDeselectAllObjectsEventArgs args)
    {
      if (args.Document.RuntimeSerialNumber != DocumentSerialNumber)
        return;

      Reset();
    }

    void HookRhinoIdle()
    {
      if (null == m_rhino_idle)
        RhinoApp.Idle += m_rhino_idle = OnRhinoIdle;
    }

    void UnhookRhinoIdle()
    {
      if (null != m_rhino_idle)
      {
        RhinoApp.Idle -= m_rhino_idle;
        m_rhino_idle = null;
      }
    }

    void OnRhinoIdle(object sender, EventArgs args)
    {
      // The handler unhooks itself first so it runs once per scheduling; a later selection event
      // hooks it again.
      UnhookRhinoIdle();
      var selected_objects = SelectedObjects;

      if (0 < selected_objects.Count)
      {
        var doc = Document;
        if (null != doc)
        {
          var textLog = new Rhino.FileIO.TextLog { IndentSize = 2 };

          // Ids whose objects can no longer be found are skipped. Each found object adds a short
          // description, its indented full description and a blank separator.
          foreach (var current_object in selected_objects)
          {
            var rhino_object = doc.Objects.Find(current_object);

            if (null != rhino_object)
            {
              textLog.Print(rhino_object.ShortDescription(false));
              textLog.PushIndent();
              rhino_object.Description(textLog);
              textLog.PopIndent();
              textLog.Print(System.Environment.NewLine);
            }
          }

          Description = textLog.ToString();
        }

        // If ids are present but the document is gone, Description keeps its previous value.
        return;
      }

      Description = null;
    }

    /// <summary>
    /// New and closed document events are not filtered by serial number, so either event from any
    /// document clears this panel's text.
    /// </summary>
    void OnNewDocument(object sender, DocumentEventArgs args)
    {
      Description = null;
    }

    void OnCloseDocument(object sender, DocumentEventArgs args)
    {
      Description = null;
    }
  }
}
