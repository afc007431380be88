/*
 * Registers the Garage command, which writes an opening message with the major, minor and build
 * parts of the running assembly's version to the command line.
 */
using Rhino;
using Rhino.Commands;
using System;
using System.Reflection;

namespace Garage
{
public class GarageCommand : Command
{

    public override string EnglishName => "Garage";

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      var version = Assembly.GetExecutingAssembly().GetName().Version;
      RhinoApp.WriteLine($"Robin's Garage ({version.Major}.{version.Minor}.{version.Build}) is open.");
      return Result.Success;
    }
  }
}
