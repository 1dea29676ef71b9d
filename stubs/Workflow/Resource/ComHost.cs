// Stand-in for the workflow engine's COM host resources (Beldevo.Workflow.Resource): a provider of
// resources of a kind, and the COM host process as such a resource. The JTPs register a provider;
// nothing they run asks it for a host, so these have no members here.
namespace Beldevo.Workflow.Resource
{
    /// <summary>Provides resources of the kind T.</summary>
    public interface IResProvider<T>
    {
    }

    /// <summary>A COM host process, as a resource.</summary>
    public interface IResCOMHost
    {
    }
}
