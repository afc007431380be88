/*
 * Keeps the list of Python scripts found in one folder, with a case-insensitive title filter and
 * an ascending or descending title sort. At construction the folder comes from saved Rhino
 * settings, or else from the user's Personal folder. Setting ScriptPath reloads the list and then
 * saves the folder back to settings. Every reload clears the filter and rebuilds all items.
 */
using Eto.Forms;
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Commands.ScriptManager
{
  class ScriptCollection : FilterCollection<ScriptItem>
  {
    public bool m_sortAscending = true;

    public ScriptCollection()
    {
      Sort = CompareScriptItems;
      LoadSettings();
      // LoadSettings must run first so that the saved folder, not the default, is the one scanned.
      LoadCollecton();
    }

    private void LoadSettings()
    {
      try
      {
        var setting = Rhino.PersistentSettings.RhinoAppSettings.AddChild("ScriptCollection");
        if (setting != null)
        {
          setting.HiddenFromUserInterface = true;
          // Writes the field directly, so restoring the folder neither reloads nor saves it again;
          // a saved folder that no longer exists is ignored.
          if (setting.TryGetString("ScriptPath", out var path))
            if (System.IO.Directory.Exists(path))
              m_scriptPath = path;
        }
      }
      catch
      {
      }
    }

    private void SaveSettings()
    {
      try
      {
        var setting = Rhino.PersistentSettings.RhinoAppSettings.AddChild("ScriptCollection");
        if (setting != null)
        {
          setting.HiddenFromUserInterface = true;
          setting.SetString("ScriptPath", ScriptPath);
        }
      }
      catch
      {
      }
    }

    public void LoadCollecton()
    {
      Clear();
      // Sorting and filtering are switched off while the list is rebuilt, and sorting is turned
      // back on only after all items are in.
      Sort = null;
      FilterText = null;

      var files = System.IO.Directory.GetFiles(ScriptPath, "*.py");
      var bag = new ConcurrentBag<ScriptItem>();
      // Items are built in parallel, so the bag's order is arbitrary; the sort restored below puts
      // them back in title order.
      Parallel.ForEach(files, file =>
      {
        ScriptItem tag = new ScriptItem(file);
        bag.Add(tag);
      });

      if (0 < bag.Count)
      {
        var items = bag.ToList();
        AddRange(items);
      }

      Sort = CompareScriptItems;
      // The SortAscending setter also refreshes the view, which applies the restored sort.
      SortAscending = true;
    }

    private string m_scriptPath;
    public string ScriptPath
    {
      get
      {
        if (string.IsNullOrEmpty(m_scriptPath))
          m_scriptPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);

        return m_scriptPath;
      }

      set
      {
        // An empty or missing folder falls back to the Personal folder, and that fallback is still
        // reloaded and saved.
        if (string.IsNullOrEmpty(value) || !System.IO.Directory.Exists(value))
          m_scriptPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
        else
          m_scriptPath = value;

        LoadCollecton();
        SaveSettings();
      }
    }

    string m_filterText;
    public string FilterText
    {
      get
      {
        return m_filterText;
      }
      set
      {
        m_filterText = value;
        FilterCollection();
      }
    }

    public bool SortAscending
    {
      get
      {
        return m_sortAscending;
      }

      set
      {
        m_sortAscending = value;
        this.Refresh();
      }
    }

    public void SetCollectionChanged()
    {
      this.OnCollectionChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
    }

    void FilterCollection()
    {
      // Trims the stored text too, so FilterText reads back trimmed. For example, "  Box " becomes
      // "Box" and, once both sides are lowercased, matches a title such as "makebox".
      this.m_filterText = this.m_filterText?.Trim();
      if (string.IsNullOrEmpty(this.m_filterText))
      {
        Filter = null;
      }
      else
      {
        Filter = (filter) =>
        {
          return filter.Title.ToLower(CultureInfo.InvariantCulture).Contains(this.m_filterText.ToLower(CultureInfo.InvariantCulture));
        };
      }

      this.Refresh();
    }


    int CompareScriptItems(ScriptItem a, ScriptItem b)
    {
      // Descending order swaps the arguments instead of negating the result.
      if (!SortAscending)
        return string.Compare(b.Title, a.Title, StringComparison.OrdinalIgnoreCase);

      return string.Compare(a.Title, b.Title, StringComparison.OrdinalIgnoreCase);
    }
  }
}
