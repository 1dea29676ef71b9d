/*
 * Chooses dot file names per face and colour, and a policy per path.
 */
using Beldevo.Workflow.Document;

namespace Beldevo.Brabetra.JTP.Screen.Plugin
{
    public interface IDotFilePolicy
    {
        string DotFileName(ISheetFace face, string color);

        FmpPolicy Policy(string path);
    }
}
