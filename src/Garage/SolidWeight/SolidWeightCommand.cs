/*
 * Hidden command that asks for closed surfaces, polysurfaces or meshes and prints the volume of
 * each. Mass properties are computed for every picked object first. Then one line per object is
 * written, labelled by its name or, when the name is empty, by its id.
 */
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input.Custom;
using System;
using System.Collections.Generic;

namespace Garage.SolidWeight
{
  [CommandStyle(Style.Hidden)]
  public class SolidWeightCommand : Command
  {
    public override string EnglishName => "SolidWeight";

    protected override Result RunCommand(Rhino.RhinoDoc doc, RunMode mode)
    {
      // The attribute filter limits picks to closed geometry.
      const ObjectType geometry_filter = ObjectType.Surface | ObjectType.PolysrfFilter | ObjectType.Mesh;
      const GeometryAttributeFilter attribute_filter = GeometryAttributeFilter.ClosedSurface | GeometryAttributeFilter.ClosedPolysrf | GeometryAttributeFilter.ClosedMesh;
      GetObject go = new GetObject();

      go.SetCommandPrompt("Select solids or solid meshes for weight calculation");
      go.GeometryFilter = geometry_filter;
      go.GeometryAttributeFilter = attribute_filter;
      go.GroupSelect = true;
      go.SubObjectSelect = false;
      // Requires at least one object with no upper limit; a cancel or any other non-success result
      // is returned unchanged.
      go.GetMultiple(1, 0);
      if (go.CommandResult() != Result.Success)
        return go.CommandResult();

      var solid_objects = new List<SolidObject>(go.ObjectCount);
      foreach (var obj_ref in go.Objects())
      {
        var rhino_object = obj_ref.Object();
        if (null == rhino_object)
          return Result.Failure;

        var solid_object = new SolidObject();

        // A Brep is tried before a mesh, so an object that yields both is measured as a Brep.
        var brep = obj_ref.Brep();
        var mesh = obj_ref.Mesh();
        if (null != brep)
          solid_object.MassProperties = VolumeMassProperties.Compute(brep);

        else if (null != mesh)
          solid_object.MassProperties = VolumeMassProperties.Compute(mesh);

        // Any object without mass properties fails the whole command before anything is printed.
        if (null == solid_object.MassProperties)
        {
          RhinoApp.WriteLine("Unable to calculate volume.");
          return Result.Failure;
        }

        solid_object.Id = rhino_object.Id;
        solid_object.Name = rhino_object.Name;
        solid_object.Geometry = rhino_object.Geometry;
        solid_objects.Add(solid_object);
      }
      foreach (var solid_object in solid_objects)
        RhinoApp.WriteLine("{0}: volume {1}", string.IsNullOrEmpty(solid_object.Name) ? solid_object.Id.ToString() : solid_object.Name, solid_object.MassProperties.Volume);
      return Result.Success;
    }
  }

  class SolidObject
  {
    public Guid Id { get; set; }
    public string Name { get; set; }
    public GeometryBase Geometry { get; set; }
    public VolumeMassProperties MassProperties { get; set; }
  }
}
