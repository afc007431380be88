/*
 * Holds the filterable, sorted list of script files for the script manager, read from one folder
 * that is kept in Rhino's persistent settings. Construction sets the title comparer, reads the
 * saved folder, loads its scripts and then loads the recent-folder list. Setting ScriptFolder
 * reloads the list. FilterText and SortAscending change the view through the base collection's
 * Filter, Sort and Refresh. ScriptFolderWatcher separately reports name changes in one folder on
 * the UI thread.
 */
using Rhino;
using Rhino.PlugIns;
using Rhino.UI;
using System;
using System.Linq;
using System.Collections.Specialized;
using Eto.Forms;
using System.IO;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using Rhino.FileIO;

namespace Garage.ScriptManager
{
  class ScriptCollection : FilterCollection<ScriptItem>
  {
    string m_scriptFolder;
    string m_filterText;
    public bool m_sortAscending = true;

    public ScriptCollection()
    {
      base.Sort = CompareScriptItems;
      LoadSettings();
      LoadCollecton();
      RecentFolders = new ScriptRecentFolders();
      RecentFolders.LoadSettings();
    }

    void LoadSettings()
    {
      try
      {
        // Settings live in a ScriptManager child of the application settings, hidden from the UI.
        // A saved folder that no longer exists is ignored, which leaves the default folder in use.
        var settings = PersistentSettings.RhinoAppSettings.AddChild("ScriptManager");
        if (null != settings)
        {
          settings.HiddenFromUserInterface = true;

          bool rc = settings.TryGetString("ScriptFolder", out var foldername);
          if (rc && Directory.Exists(foldername))
            m_scriptFolder = foldername;
        }
      }
      catch
      {
      }
    }

    void SaveSettings()
    {
      try
      {
        var settings = PersistentSettings.RhinoAppSettings.AddChild("ScriptManager");
        if (null != settings)
        {
          settings.HiddenFromUserInterface = true;
          settings.SetString("ScriptFolder", ScriptFolder);
        }
      }
      catch
      {
      }
    }

    /// <summary>
    /// Reloads from the top level of ScriptFolder only, keeping names ending in .py, .cs or .rvb.
    /// The match is case-sensitive, so Test.PY is left out. Returns Count after the filter has been
    /// cleared.
    /// </summary>
    public int LoadCollecton()
    {
      Clear();
      // Sort is detached while items are added and reattached afterwards; setting SortAscending
      // then refreshes the view once.
      base.Sort = null;
      FilterText = null;

      var file_enumerator = Directory.EnumerateFiles(ScriptFolder, "*.*", SearchOption.TopDirectoryOnly).Where(s => s.EndsWith(".py") || s.EndsWith(".cs") || s.EndsWith(".rvb"));


      var list = new ConcurrentBag<ScriptItem>();
      // Items are built in parallel into a bag whose order is undefined, and the title sort
      // restores a stable order.
      Parallel.ForEach(file_enumerator, file =>
      {
        var script = new ScriptItem(file);
        list.Add(script);
      });

      if (!list.IsEmpty)
      {
        AddRange(list.ToList());
      }

      base.Sort = CompareScriptItems;
      SortAscending = true;

      return base.Count;
    }

    #region Folder

    public string ScriptFolder
    {
      get
      {
        if (string.IsNullOrEmpty(m_scriptFolder))
          m_scriptFolder = DefaultFolder;

        return m_scriptFolder;
      }
      set
      {
        // A null, empty or missing path falls back to the Documents folder, which is still loaded.
        if (string.IsNullOrEmpty(value) || !Directory.Exists(value))
          m_scriptFolder = DefaultFolder;
        else
          m_scriptFolder = value;

        // A folder is persisted and added to the recent folders only if it yields at least one
        // script.
        if (LoadCollecton() > 0)
        {
          SaveSettings();
          RecentFolders.Add(m_scriptFolder);
        }
      }
    }

    public ScriptRecentFolders RecentFolders { get; private set; }
    public FileSystemWatcher Watcher { get; private set; }


    #endregion

    #region Filter

    //Filter
    public string FilterText
    {
      get { return m_filterText; }
      set
      {
        m_filterText = value;
        FilterCollection();
      }
    }

    public void ClearFilterText()
    {
      m_filterText = null;
      FilterCollection();
    }
    #endregion

    #region Sorting
    public bool SortAscending
    {
      get { return m_sortAscending; }
      set
      {
        m_sortAscending = value;
        Refresh();
      }
    }
    #endregion

    public void SetCollectionChanged()
    {
      OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
    }

    void FilterCollection()
    {
      // Because the text is trimmed, a filter of only whitespace clears the filter.
      m_filterText = m_filterText?.Trim();

      // Matching is a case-insensitive substring test on Title. For example, " Box " trims to
      // "box", which keeps "MakeBox" and drops "Sphere".
      if (string.IsNullOrEmpty(m_filterText))
        Filter = null;

      else
        Filter = filter => filter.Title.ToLower(System.Globalization.CultureInfo.InvariantCulture).Contains(m_filterText.ToLower(System.Globalization.CultureInfo.InvariantCulture));
      Refresh();
    }

    /// <summary>
    /// Titles are compared ordinally, ignoring case, and descending order just swaps the arguments.
    /// Ascending puts "alpha" before "Beta"; descending reverses them.
    /// </summary>
    int CompareScriptItems(ScriptItem a, ScriptItem b)
    {
      return SortAscending ? string.Compare(a.Title, b.Title, StringComparison.OrdinalIgnoreCase) : string.Compare(b.Title, a.Title, StringComparison.OrdinalIgnoreCase);
    }

    static string DefaultFolder => Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
  }

  /// <summary>
  /// Wraps a FileSystemWatcher on one folder, without subfolders, that watches only file and
  /// directory name changes.
  /// </summary>
  class ScriptFolderWatcher
  {
    readonly FileSystemWatcher m_watcher;

    static string[] Filters
    {
      get
      {
        var filters = new List<string> { ".py", ".cs" };
        // RhinoScript files count only when running on Windows.
        if (Rhino.Runtime.HostUtils.RunningOnWindows)
          filters.Add(".rvb");

        return filters.ToArray();
      }
    }

    public event ScriptFolderWatcherEventHandler Changed;

    public ScriptFolderWatcher(string folder, bool enable)
    {
      m_watcher = new FileSystemWatcher(folder)
      {
        EnableRaisingEvents = enable,
        NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName,
        IncludeSubdirectories = false
      };

      m_watcher.Changed += OnChanged;
      m_watcher.Created += OnChanged;
      m_watcher.Deleted += OnChanged;
      m_watcher.Renamed += OnChanged;
      m_watcher.Error += OnError;
    }

    public string Folder
    {
      get { return m_watcher.Path; }
      set { m_watcher.Path = value; }
    }

    public bool Enable
    {
      get { return m_watcher.EnableRaisingEvents; }
      set { m_watcher.EnableRaisingEvents = value; }
    }

    /// <summary>
    /// Watcher events are forwarded to Changed on Rhino's UI thread, and only for paths whose
    /// extension is one of the script extensions.
    /// </summary>
    void OnChanged(object source, FileSystemEventArgs e)
    {
      if (MatchesFilter(e.FullPath))
        RhinoApp.InvokeOnUiThread(Changed);
    }

    void OnError(object sender, ErrorEventArgs e)
    {
    }

    /// <summary>
    /// The extension is compared case-sensitively with Filters. A path that makes FileInfo throw
    /// yields false.
    /// </summary>
    static bool MatchesFilter(string fullPath)
    {
      bool rc = false;
      try
      {
        var fileInfo = new FileInfo(fullPath);

        foreach (string filter in Filters)
        {
          if (fileInfo.Extension.Equals(filter))
          {
            rc = true;
            break;
          }
        }
      }
      catch
      {
      }
      return rc;
    }
  }
}
