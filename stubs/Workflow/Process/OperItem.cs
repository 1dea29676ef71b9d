// Stand-in for the workflow engine's operation item (Beldevo.Workflow.Process): the platform
// hands a JTP each operation as an IOper; OperItem reads what the JTP needs of it (the job ticket,
// the job's name, the ids).
using System;
using System.Collections;
using System.Linq;
using System.Xml;
using Beldevo.Workflow.Document;
using Beldevo.Workflow.Process.RIP;
using Beldevo.Workflow.Process.RIP.Ticket;

namespace Beldevo.Workflow.Process
{
    /// <summary>An operation of the platform, as it is handed to a JTP (the host program implements it).</summary>
    public interface IOper
    {
        void GetProcID(out uint procID);

        void GetOperID(out uint operID);

        /// <summary>The path of the job ticket (JDF) of the operation.</summary>
        void GetJDFile(out string pathName);

        void GetJobName(out string jobName);

        /// <summary>The resources of the job.</summary>
        void GetJobRes(out IJobRes jobRes);

        /// <summary>Shows a message to the operator: title, text and type (0 message, 1 warning, 2 error).</summary>
        void ReportOpInfo(string title, string message, byte type);

        /// <summary>Shows the progress: "name/percent".</summary>
        void ReportPrg(string progress);

        void Complete(ItemStatus status);
    }

    /// <summary>An operation that also tells the ID of its job (the platform's operations implement it).</summary>
    public interface IOper2 : IOper
    {
        void GetJobID(out uint jobID);
    }

    /// <summary>The resources of a job, as the platform keeps them.</summary>
    public interface IJobRes
    {
        /// <summary>
        /// The spot colours of pages, each page given as "path\npage number" and joined by "|":
        /// an array of Beldevo.Brabetra.SpotItem.
        /// </summary>
        object get_spotList(string pages);
    }

    [Serializable]
    public class OperItem
    {
        public OperItem(IOper oper, uint jtpID)
        {
            Oper = oper;
            JtpID = jtpID;
            uint id;
            oper.GetProcID(out id);
            ProcID = id;
            oper.GetOperID(out id);
            OperID = id;
            string text;
            oper.GetJDFile(out text);
            JDFile = text;
            oper.GetJobName(out text);
            JobName = text;
            IJobRes res;
            oper.GetJobRes(out res);
            JobRes = res;
            Jdf = new XmlDocument { XmlResolver = null };
            Jdf.Load(JDFile);
            var oper2 = oper as IOper2;
            if (oper2 != null)
            {
                oper2.GetJobID(out id);
                JobID = id;
            }
            // The platform submits a node's ticket with ID="Node{row ID}" on its root and
            // ID="JTP{jtp ID}_{node number}" on the JDF inside it.
            Root = Jdf.DocumentElement;
            NodeRowID = IDAfter(Root.GetAttribute("ID"), "Node");
            var jdf = Root.SelectSingleNode("JDF") as XmlElement;
            string jdfID = jdf == null ? string.Empty : jdf.GetAttribute("ID");
            NodeID = IDAfter(jdfID.Substring(jdfID.IndexOf('_') + 1), string.Empty);
        }

        static int IDAfter(string text, string prefix)
        {
            int id;
            return text.StartsWith(prefix, StringComparison.Ordinal)
                && int.TryParse(text.Substring(prefix.Length), out id) ? id : 0;
        }

        public IOper Oper { get; private set; }

        public uint JtpID { get; private set; }

        public uint ProcID { get; private set; }

        public uint OperID { get; private set; }

        public string JDFile { get; private set; }

        public string JobName { get; private set; }

        public IJobRes JobRes { get; private set; }

        /// <summary>The job's ID; 0 when the operation does not tell it (IOper2).</summary>
        public uint JobID { get; private set; }

        /// <summary>The row ID of the node (Node.ID) whose ticket this is.</summary>
        public int NodeRowID { get; private set; }

        /// <summary>The node's number within its job.</summary>
        public int NodeID { get; private set; }

        /// <summary>The root element of the job ticket.</summary>
        public XmlElement Root { get; private set; }

        /// <summary>The job ticket, loaded from JDFile.</summary>
        public XmlDocument Jdf { get; private set; }
    }

    /// <summary>
    /// Wrote the TIFF pages of a product into the job ticket; the JTPs stopped doing so in 5.0 and
    /// nothing calls it. It writes nothing here.
    /// </summary>
    public static class WriteTIF2JDF
    {
        public static void Init(IExecItem item, IDocAdapter2 product)
        {
        }
    }
}
