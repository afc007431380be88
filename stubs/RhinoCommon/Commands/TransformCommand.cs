// Stand-in for the CAD host's SDK: commands that move or copy picked objects (Rhino.Commands).
using Rhino.Collections;
using Rhino.Geometry;
using Rhino.Input.Custom;

namespace Rhino.Commands
{
    public abstract class TransformCommand : Command
    {
        /// <summary>Selected objects count when there are any; otherwise asks for objects.</summary>
        protected Result SelectObjects(string prompt, TransformObjectList list)
        {
            var go = new GetObject();
            go.SetCommandPrompt(prompt);
            go.GetMultiple(1, 0);
            if (go.CommandResult() != Result.Success) return go.CommandResult();
            foreach (var r in go.Objects()) list.Add(r.Object());
            return Result.Success;
        }

        /// <summary>Moves the objects, or adds moved copies when copy is true.</summary>
        protected void TransformObjects(TransformObjectList list, Transform xform, bool copy, bool autoHistory)
        {
            foreach (var obj in list) obj.Document.Objects.Transform(obj.Id, xform, !copy);
        }
    }
}
