// Stand-in for the CAD host's SDK: plug-ins (Rhino.PlugIns). Loading is done by
// Rhino.Runtime.HostUtils.LoadPlugIn.
namespace Rhino.PlugIns
{
    public enum LoadReturnCode { Success = 1, ErrorShowDialog = 0, ErrorNoDialog = -1 }

    public abstract class PlugIn
    {
        public string Name => GetType().Assembly.GetName().Name;

        protected virtual LoadReturnCode OnLoad(ref string errorMessage) => LoadReturnCode.Success;
        internal LoadReturnCode Load(ref string errorMessage) => OnLoad(ref errorMessage);
    }
}
