/*
 * Carries an operation's job ID, process ID, result code and JDF element.
 */
using System.Xml;

namespace Beldevo.Brabetra.Process
{
    public struct OperResult
    {
        public int JobID;
        public int ProcID;
        public int Result; //返回值
        public XmlElement JDF;
    }
}
