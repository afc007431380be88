using System;
using System.Collections.Generic;
using System.Linq;
using Rhino;

namespace Garage.ScriptManager
{
  /// <summary>
  /// The script folders used most recently, newest first and without repeats, kept in the
  /// application settings under the same "ScriptManager" child as the script folder.
  /// </summary>
  class ScriptRecentFolders
  {
    readonly List<string> m_folders = new List<string>();

    public IReadOnlyList<string> Folders => m_folders;

    public void LoadSettings()
    {
      m_folders.Clear();
      var settings = PersistentSettings.RhinoAppSettings.AddChild("ScriptManager");
      if (settings.TryGetStringList("RecentFolders", out var folders))
        m_folders.AddRange(folders.Distinct(StringComparer.Ordinal));
    }

    /// <summary>Moves the folder to the front and saves the list.</summary>
    public void Add(string folder)
    {
      m_folders.Remove(folder);
      m_folders.Insert(0, folder);
      PersistentSettings.RhinoAppSettings.AddChild("ScriptManager").SetStringList("RecentFolders", m_folders.ToArray());
    }
  }
}
