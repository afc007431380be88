/*
 * Moves or copies the selected objects from a base point, using the active construction plane
 * there, to a picked point on a mesh. The prompts come in order: objects first, then a base point,
 * then a mesh, and last a point on that mesh, which shows a live preview of the transformed
 * objects. GetPointOnMesh computes the transform from the source plane and the picked point. The
 * Copy toggle is offered at both point prompts, and its last value is kept on the command for
 * later runs.
 */
using Rhino;
using Rhino.Collections;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;

namespace Garage.Commands
{
    public class OrientOnMeshCommand : TransformCommand
    {
        /// <summary>
        /// Kept on the command object, so each run starts the Copy toggle from the choice made in
        /// the previous run.
        /// </summary>
        private bool CopyObjects { get; set; } = false;
        public override string EnglishName => "OrientOnMesh";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            TransformObjectList transform_objects = new TransformObjectList();
            Result rc = SelectObjects("Select objects to orient on mesh", transform_objects);
            if (rc != Result.Success)
                return rc;

            OptionToggle ot = new OptionToggle(CopyObjects, "No", "Yes");
            GetPoint gp = new GetPoint();
            gp.SetCommandPrompt("Point to move from");
            gp.AddOptionToggle("Copy", ref ot);
            GetResult res;
            // Picking the Copy option flips the toggle and returns Option, so the prompt repeats
            // until a point is picked or the prompt is cancelled.
            do
            {
                res = gp.Get();
            } while (res == GetResult.Option);
            if (res != GetResult.Point)
                return Result.Cancel;

            // The source frame is the picking view's construction plane moved to the base point.
            Plane plane = gp.View().ActiveViewport.ConstructionPlane();
            plane.Origin = gp.Point();

            GetObject go = new GetObject();
            go.SetCommandPrompt("Mesh to orient on");
            go.GeometryFilter = ObjectType.Mesh;
            // Preselection is off so the objects already selected for moving are not taken as the
            // mesh, and they stay selected while the mesh is picked.
            go.EnablePreSelect(false, true);
            go.DeselectAllBeforePostSelect = false;
            go.Get();
            if (go.CommandResult() != Result.Success)
                return go.CommandResult();

            Mesh mesh = go.Object(0).Mesh();
            if (null == mesh)
                return Result.Failure;

            GetPointOnMesh gpom = new GetPointOnMesh(mesh, plane);
            gpom.SetCommandPrompt("Point on mesh to orient to");
            gpom.AddOptionToggle("Copy", ref ot);
            // Registering the objects lets the prompt draw them transformed while the cursor
            // moves.
            gpom.AddTransformObjects(transform_objects);
            do
            {
                res = gpom.GetXform();
            } while (res == GetResult.Option);
            if (res != GetResult.Point)
                return Result.Cancel;

            CopyObjects = ot.CurrentValue;

            Rhino.Display.RhinoView view = gpom.View();
            if (null != view)
            {
                Transform xf = gpom.CalculateTransform(view.ActiveViewport, gpom.Point());
                // An invalid or identity transform leaves the objects untouched.
                if (xf.IsValid && !xf.IsIdentity)
                    TransformObjects(transform_objects, xf, CopyObjects, CopyObjects);
            }

            doc.Views.Redraw();
            return Result.Success;
        }
    }
}
