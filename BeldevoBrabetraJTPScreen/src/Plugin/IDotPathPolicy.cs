/*
 * Resolves the dot output path and a shared path for a work item.
 */
namespace Beldevo.Brabetra.JTP.Screen.Plugin
{
    public interface IDotPathPolicy
    {
        string DotPath(Beldevo.Workflow.Process.IWorkItem item);

        string SharedPath(Beldevo.Workflow.Process.IWorkItem item);
    }//IDotPathPolicy
}
