// Stand-in for the CAD host's SDK: the objects a transform command moves (Rhino.Collections).
using System.Collections.Generic;
using Rhino.DocObjects;

namespace Rhino.Collections
{
    public class TransformObjectList : List<RhinoObject>
    {
    }
}
