// Stand-in for the Elecroc workflow server (see Program.cs): the JTPs' parameters and properties,
// and what ProcessInfo reads of the processes. A node's parameters are its parameter file in the
// job's folder (the base library's JTPNode.Parameter, Node{n}.xml); the ones saved for one run
// only are Node{n}_temp.xml beside it. A JTP's parameter templates are SERVER\Template\<JTPID>\
// <name>.xml; the template "default" (jtpparam's savedefault) stands before the JTP's own
// parameter file (JTPs.XMLLoc + XMLName) as its default parameters.
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Beldevo.Brabetra.Client;
using Beldevo.Brabetra.JTP;
using Beldevo.Brabetra.Process;

namespace Beldevo.Brabetra.ElecrocServer
{
    public partial class ElecrocClientService
    {
        /// <summary>A node's parameters (NodeID), or a JTP's default parameters (JTPID), as lines of XML.</summary>
        RetJTPParam Answer(GetJTPParam r)
        {
            if (r.NodeID != 0)
                return new RetJTPParam { Content = Lines(DBTrans.Snapshot().AutoSubmit(db => ((IJTPNode)db.LoadNode(r.NodeID)).Parameter)) };
            string tpl = TplFile(r.JTPID, "default");
            return new RetJTPParam { Content = File.ReadAllLines(File.Exists(tpl) ? tpl : DBTrans.Snapshot().AutoSubmit(db => db.LoadJTP(r.JTPID).XmlPathName)) };
        }

        static string[] Lines(XmlElement xml)
        {
            var text = new StringBuilder();
            using (XmlWriter w = XmlWriter.Create(text, new XmlWriterSettings { Indent = true, OmitXmlDeclaration = true }))
                xml.WriteTo(w);
            return text.ToString().Replace("\r\n", "\n").Split('\n');
        }

        void Answer(SetJTPParam r)
        {
            var doc = new XmlDocument { XmlResolver = null };
            doc.LoadXml(string.Join("\n", r.Content));
            DBTrans.Snapshot().AutoSubmit(db => ((IJTPNode)db.LoadNode(r.NodeID)).Parameter = doc.DocumentElement);
        }

        void Answer(SetJTPParamTemp r)
        {
            var row = DBTrans.Snapshot().AutoSubmit(db => db.LoadNode(r.NodeID).DBRow);
            File.WriteAllLines(TempParamFile(row.JobID, row.NodeID), r.Content);
        }

        /// <summary>The node's parameters for one run, by its job and its number in the job.</summary>
        static string TempParamFile(int jobID, int jobNodeID)
        {
            return ElecrocSvc.JobPath(jobID) + string.Format("Node{0}_temp.xml", jobNodeID);
        }

        static string TplDir(int jtpID)
        {
            return ElecrocSvc.Instance.ServerRoot + @"\Template\" + jtpID;
        }

        static string TplFile(int jtpID, string name)
        {
            return TplDir(jtpID) + @"\" + name + ".xml";
        }

        RetParamTplList Answer(GetParamTplList r)
        {
            var dir = new DirectoryInfo(TplDir(r.JTPID));
            return new RetParamTplList
            {
                TplNameList = dir.Exists ? dir.GetFiles("*.xml").Select(f => Path.GetFileNameWithoutExtension(f.Name)).OrderBy(o => o).ToArray() : new string[0]
            };
        }

        RetJTPParam Answer(GetJTPParamTpl r)
        {
            return new RetJTPParam { Content = File.ReadAllLines(TplFile(r.JTPID, r.TplName)) };
        }

        void Answer(SaveJTPParamTpl r)
        {
            string file = TplFile(r.JTPID, r.TplName);
            Directory.CreateDirectory(TplDir(r.JTPID));
            File.WriteAllLines(file, r.Content);
        }

        void Answer(DeleteJTPParamTpl r)
        {
            File.Delete(TplFile(r.JTPID, r.TplName));
        }

        /// <summary>
        /// The JTP's properties as INI text: [Parameters] holds the attributes of its parameter
        /// list's root (XMLLoc + XMLName with "_para" before the extension, where JT reads the
        /// JTP's Device). Empty when the JTP has no such file. Nothing is cached, so an update reads
        /// the file again as every request does.
        /// </summary>
        RetJTPProps Answer(LoadJTPProps r)
        {
            string path = DBTrans.Snapshot().AutoSubmit(db => db.LoadJTP(r.JTPID).XmlPathName);
            path = path.Insert(path.LastIndexOf('.'), "_para");
            if (!File.Exists(path))
                return new RetJTPProps { Props = "" };
            var doc = new XmlDocument { XmlResolver = null };
            doc.Load(path);
            var ini = new INIFileAccessor();
            ini.CreateSection("Parameters");
            foreach (XmlAttribute a in doc.DocumentElement.Attributes)
                ini["Parameters", a.Name] = a.Value;
            return new RetJTPProps { Props = ini.ToString() };
        }

        /// <summary>
        /// The paper white of the device in a colour solution is measured by the colour engine,
        /// which cannot be had: no values are known.
        /// </summary>
        RetWhitePoint Answer(WhitePointMsg r)
        {
            return new RetWhitePoint { Value = new float[0] };
        }

        /// <summary>The processes the process started (ProcessInfo's subprocess), with their operation's JTP, node and state.</summary>
        RetChildrenProcesses Answer(GetChildrenProcesses r)
        {
            return DBTrans.Snapshot().AutoSubmit(db => new RetChildrenProcesses
            {
                ProcInfos = db.ProcessesFromParent(r.ParentProcID).OrderBy(p => p.ProcessID).ToList().Select(p => new ProcInfo
                {
                    ProcID = p.ProcessID,
                    JobID = p.JobID,
                    JTPID = p.Oper == null ? 0 : p.Oper.JTPID,
                    NodeID = p.Oper == null ? 0 : db.NodesFromJob(p.JobID).Where(n => n.NodeID == p.Oper.OperID).Select(n => n.ID).FirstOrDefault(),
                    Status = p.Oper == null ? 0 : p.Oper.Status,
                    SubmitTime = p.SubmitTime.Ticks,
                    EndTime = p.EndTime.HasValue ? p.EndTime.Value.Ticks : 0,
                    Priority = p.Priority,
                    Canceled = p.CancelTag,
                    Error = p.ErrorTag,
                    Finished = p.FinishTag,
                }).ToArray()
            });
        }

        /// <summary>The tags of a process of the Elecroc catalog (Type 0) or of the ElecrocBak catalog (Type 1).</summary>
        RetProcessState Answer(GetProcessState r)
        {
            DB.Process p = DBTrans.Snapshot().AutoSubmit(db => r.Type == 1
                ? db.Context.ExecuteQuery<DB.Process>("SELECT * FROM ElecrocBak..Process WHERE ProcessID = {0} AND JobID = {1}", r.ProcessID, r.JobID).FirstOrDefault()
                : db.ProcessFromID(r.ProcessID));
            if (p == null)
                throw ExceptionBase.Instance(-1, "No process " + r.ProcessID);
            return new RetProcessState { FinishTag = p.FinishTag, CancleTag = p.CancelTag, ErrorTag = p.ErrorTag };
        }
    }
}
