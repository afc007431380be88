/*
 * Declares a folder-change delegate and an enumeration of script languages.
 */
namespace Garage.ScriptManager;

public delegate void ScriptFolderWatcherEventHandler();   // Watch Folder Changed

enum ScriptLanguage
{
  None,
  Python,
  CSharp,
  RhinoScript
}
