/*
 * Typed view of a RIP work item: its operation, document item, sheet face and, for presep items,
 * colour and origin.
 */
using Beldevo.Workflow.Process;
using Beldevo.Workflow.Document;

namespace Beldevo.Brabetra.JTP.Screen.Plugin
{
    public interface IRipWorkInfo
    {
        OperItem Oper { get; }

        IWorkItem Item { get; }

        IDocItem DocItem { get; }

        ISheetFace Sheet { get; }

        bool isPresep { get; }

        string Color { get; }

        PresepOrigin Presep { get; }
    }
}
