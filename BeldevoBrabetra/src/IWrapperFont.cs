/*
 * Declares int-returning font calls keyed by a JTP ID, plus AddLackFont and ResetLackFont, which
 * take no ID.
 */
using System.Runtime.Remoting;

namespace Beldevo.Brabetra
{
    public interface IWrapperFont
    {
        int AddFont(int JTPID, string fonts);

        int DelFont(int JTPID, string fonts);

        int GetAllFontInfo(int JTPID, out string fonts);

        int AddLackFont(string fonts);

        int ResetLackFont();
    }
}
