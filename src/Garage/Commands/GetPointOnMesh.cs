using Rhino.Display;
using Rhino.Geometry;
using Rhino.Input.Custom;

namespace Garage.Commands
{
    /// <summary>
    /// Gets a point on the mesh; the transform moves the source plane onto the mesh at that point,
    /// its origin there and its Z axis along the mesh normal.
    /// </summary>
    class GetPointOnMesh : GetTransform
    {
        private readonly Mesh m_mesh;
        private readonly Plane m_plane;

        public GetPointOnMesh(Mesh mesh, Plane plane)
        {
            m_mesh = mesh;
            m_plane = plane;
            // Points off the mesh are pulled to the closest point on it.
            Constrain(mesh, false);
        }

        public override Transform CalculateTransform(RhinoViewport viewport, Point3d point)
        {
            MeshPoint mesh_point = m_mesh.ClosestMeshPoint(point, 0.0);
            if (null == mesh_point)
                return Transform.Identity;

            Vector3d normal = m_mesh.NormalAt(mesh_point);
            Plane target = new Plane(mesh_point.Point, normal);
            return Transform.PlaneToPlane(m_plane, target);
        }
    }
}
