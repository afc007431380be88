/*
 * Plug-in entry point. The constructor stores the plug-in as the static Instance that panel
 * registration reads, and loading registers the script manager and What panels before reporting
 * success.
 */
using Garage.ScriptManager;
using Garage.WhatPanel;
using Rhino.PlugIns;

namespace Garage
{
  public class GaragePlugin : PlugIn
  {
    public GaragePlugin()
    {
      Instance = this;
    }

    ///<summary>Gets the only instance of the plug-in.</summary>
    public static new GaragePlugin Instance { get; private set; }

    protected override LoadReturnCode OnLoad(ref string errorMessage)
    {
      ScriptManagerPanel.Register();
      WhatPanel.WhatPanel.Register();
      return LoadReturnCode.Success;
    }
  }
}
