using Beldevo.Interop;
using Beldevo.Workflow.Resource;

namespace Beldevo.Brabetra
{
    /// <summary>The COM host that the JTPs of a process share (registered as a service; nothing asks it for its host yet).</summary>
    public interface ISharedComHost
    {
    }
}

namespace Beldevo.Brabetra.Services
{
    /// <summary>Provides the COM host resources of the engine (registered as a service).</summary>
    public class HostProvider : IResProvider<IResCOMHost>
    {
    }

    public class SharedComHost : ISharedComHost
    {
    }
}
