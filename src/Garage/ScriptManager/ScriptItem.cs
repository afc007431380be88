/*
 * View model for one script file. It takes the title and language from the path, supplies a
 * language icon and reports file state. It runs, edits or reveals the file through Rhino commands
 * or Explorer. The three icons are static and shared, and the first construction fills them under
 * a lock.
 */
using System.IO;
using Eto.Drawing;
using Rhino;
using Rhino.UI;

namespace Garage.ScriptManager
{
  class ScriptItem : ViewModel
  {
    static Image g_imageVB;
    static Image g_imagePY;
    static Image g_imageCS;
    static readonly object g_imageLock = new object();

    public ScriptItem(string path)
    {
      FullPath = path;
      Title = Path.GetFileNameWithoutExtension(path);

      // The language comes from the path's suffix; a path matching none keeps the enum's default
      // value.
      if (path.EndsWith(".py"))
        Language = ScriptLanguage.Python;
      else if (path.EndsWith(".cs"))
        Language = ScriptLanguage.CSharp;
      else if (path.EndsWith(".rvb"))
        Language = ScriptLanguage.RhinoScript;

      // Icons are loaded once and shared by every item. Items are made on several threads at once.
      lock (g_imageLock)
      {
        if (null == g_imagePY)
          g_imagePY = LoadDefaultImage(ScriptLanguage.Python);
        if (null == g_imageCS)
          g_imageCS = LoadDefaultImage(ScriptLanguage.CSharp);
        if (null == g_imageVB)
          g_imageVB = LoadDefaultImage(ScriptLanguage.RhinoScript);
      }
    }

    public string FullPath { get; private set; }
    public string Title { get; set; }
    public string Description { get; set; }
    public ScriptLanguage Language { get; private set; }

    Image m_image;
    public Image Image
    {
      get
      {
        // If no image has been set explicitly, the shared icon for the item's language is
        // returned.
        if (null == m_image)
        {
          if (Language == ScriptLanguage.Python)
            return g_imagePY;
          if (Language == ScriptLanguage.CSharp)
            return g_imageCS;
          if (Language == ScriptLanguage.RhinoScript)
            return g_imageVB;
        }

        return m_image;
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
        // Defaults to true, so a check that throws treats the file as present.
        bool rc = true;
        try
        {
          rc = File.Exists(FullPath);
        }
        catch
        {
        }

        return rc;
      }
    }

    public bool IsReadOnly
    {
      get
      {
        // Defaults to true, so a file whose info cannot be read counts as read-only and is not
        // editable.
        bool rc = true;
        try
        {
          var info = new FileInfo(FullPath);
          rc = info.IsReadOnly;
        }
        catch
        {
        }

        return rc;
      }
    }

    public void Run()
    {
      if (Exists)
      {
        string cmd = null;
        // Python and C# run through the script editor and RhinoScript through LoadScript. The path
        // is quoted so spaces survive, and false turns off echoing of the command.
        if (Language == ScriptLanguage.Python || Language == ScriptLanguage.CSharp)
          cmd = "_-ScriptEditor _Run \"" + FullPath + "\"";
        else if (Language == ScriptLanguage.RhinoScript)
          cmd = "_-LoadScript \"" + FullPath + "\"";

        RhinoApp.RunScript(cmd, false);
      }
    }

    public bool CanEdit()
    {
      // Adds a language check to the tests in Edit, so RhinoScript items are never offered for
      // editing.
      return Exists && !IsReadOnly && Language != ScriptLanguage.RhinoScript;
    }

    public void Edit()
    {
      if (Exists && !IsReadOnly)
      {
        var cmd = "_-ScriptEditor _Open \"" + FullPath + "\"";
        RhinoApp.RunScript(cmd, false);
      }
    }

    public void Show()
    {
      if (Exists)
      {
        try
        {
          // Explorer's /select option opens the folder with the file highlighted; a failure to
          // start it is ignored.
          var folder = "/select, \"" + FullPath + "\"";
          System.Diagnostics.Process.Start("explorer.exe", folder);
        }
        catch
        {
        }
      }
    }

    Image LoadDefaultImage(ScriptLanguage language)
    {
      string resource = null;

      // Embedded resource names are built from the Garage namespace name plus the icon's file
      // name.
      if (language == ScriptLanguage.Python)
        resource = $"{nameof(Garage)}.Resources.PyItem.svg";
      else if (language == ScriptLanguage.CSharp)
        resource = $"{nameof(Garage)}.Resources.CSItem.svg";
      else if (language == ScriptLanguage.RhinoScript)
        resource = $"{nameof(Garage)}.Resources.VBItem.svg";

      if (!string.IsNullOrEmpty(resource))
        return ScriptManagerViewModel.SvgImageFromResource(resource);

      return null;
    }
  }
}
