/*
 * Represents one script file: its path, its title (the file name without extension) and an icon
 * that falls back to one Python image shared by every item. Run, Edit and Show each check that the
 * file still exists, then hand the path to a Rhino command or to Explorer.
 */
using System.IO;
using Eto.Drawing;
using Rhino.UI;

namespace Commands.ScriptManager
{
  class ScriptItem : ViewModel
  {
    private static Image g_python;
    private static readonly object g_pythonLock = new object();
    private Image m_image;

    public ScriptItem(string path)
    {
      FullPath = path;
      Title = Path.GetFileNameWithoutExtension(path);
      // Items are made on several threads at once; the icon is loaded by one of them.
      lock (g_pythonLock)
      {
        if (null == g_python)
          g_python = LoadDefaultImage();
      }
    }

    public string FullPath { get; private set; }
    public string Title { get; set; }
    public string Description { get; set; }

    public Image Image
    {
      get
      {
        return m_image ?? g_python;
      }
      set
      {
        m_image = value;
      }
    }

    public bool Exists
    {
      get
      {
        // Starts as true, so if the check throws, the item is treated as existing.
        bool rc = true;
        try { rc = File.Exists(this.FullPath); }
        catch { }
        return rc;
      }
    }

    public bool IsReadOnly
    {
      get
      {
        // Starts as true, so a file whose attributes can't be read counts as read-only and Edit
        // does nothing.
        bool rc = true;
        try
        {
          var f = new FileInfo(FullPath);
          rc = f.IsReadOnly;
        }
        catch { }

        return rc;
      }
    }

    public void Run()
    {
      // The path is quoted so that a folder name with spaces reaches the command as one argument.
      if (Exists)
        Rhino.RhinoApp.RunScript("_-RunPythonScript \"" + FullPath + "\"", false);
    }

    public void Edit()
    {
      if (Exists)
        if (!IsReadOnly)
          Rhino.RhinoApp.RunScript("_-ScriptEditor _Open \"" + FullPath + "\"", false);
    }

    public void Show()
    {
      if (Exists)
      {
        try
        {
          string argument = "/select, \"" + FullPath + "\"";
          System.Diagnostics.Process.Start("explorer.exe", argument);
        }
        catch { }
      }
    }

    private Image LoadDefaultImage()
    {
      return DrawingUtilities.LoadBitmapWithScaleDown("Garage.Resources.Python.ico", 24).ToEto();
    }
  }
}
