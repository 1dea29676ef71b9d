namespace Beldevo.Brabetra.Client.Archive.NodeUpdate
{
    using System.Xml;

    using DBSvc;

    /// <summary>
    /// 从4.1、4.5版本转至4.6版本。The parameters of these editions reach the 4.6 form through
    /// DefaultUpdateCmm's per-type merge, which runs after the version steps; this step changes
    /// neither document.
    /// </summary>
    public class ConvertTo4_6en : IVersionConversation
    {
        public void Convert(XmlDocument oldDoc, XmlDocument newDoc, JTPClass jtp)
        {
        }
    }
}
