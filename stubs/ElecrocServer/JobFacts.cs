// Stand-in for the Elecroc workflow server (see Program.cs): what the server knows of a job's
// resources and has no column for in the database, kept in the job's folder as ResFacts.xml:
//   <Input Node="node row" Res="resource" Prefix="..." RefID="..."/>     a node input's prefix and reference
//   <Page Res="resource" TypeCode="" TypePageNo="" Creep=""/>            a page's type, numbering, creep
//   <Substitute Old="page" New="page" User="" Time="" Detail="log line"/> a page replaced by another
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Beldevo.Brabetra.ElecrocServer
{
    static class JobFacts
    {
        static readonly object Sync = new object();

        static string FileOf(int jobID)
        {
            return ElecrocSvc.JobPath(jobID) + "ResFacts.xml";
        }

        /// <summary>The job's facts as they are now (an empty root when there are none).</summary>
        public static XElement Read(int jobID)
        {
            lock (Sync)
            {
                string file = FileOf(jobID);
                return File.Exists(file) ? XElement.Load(file) : new XElement("ResFacts");
            }
        }

        /// <summary>Reads the job's facts, lets edit change them and writes them back.</summary>
        public static void Change(int jobID, Action<XElement> edit)
        {
            lock (Sync)
            {
                string file = FileOf(jobID);
                XElement root = File.Exists(file) ? XElement.Load(file) : new XElement("ResFacts");
                edit(root);
                Directory.CreateDirectory(ElecrocSvc.JobPath(jobID));
                root.Save(file);
            }
        }

        /// <summary>The element of that name whose Res is resID, added when there is none.</summary>
        public static XElement Of(XElement root, string name, int resID)
        {
            XElement e = root.Elements(name).FirstOrDefault(o => (int)o.Attribute("Res") == resID);
            if (e == null)
                root.Add(e = new XElement(name, new XAttribute("Res", resID)));
            return e;
        }

        /// <summary>A page's attribute as a number, 0 when it was never set.</summary>
        public static float PageValue(XElement root, int resID, string attr)
        {
            XElement e = root.Elements("Page").FirstOrDefault(o => (int)o.Attribute("Res") == resID);
            return e == null || e.Attribute(attr) == null ? 0 : float.Parse(e.Attribute(attr).Value, CultureInfo.InvariantCulture);
        }

        /// <summary>The inputs of the node recorded with their prefix and reference, by resource.</summary>
        public static Dictionary<int, XElement> Inputs(XElement root, int nodeID)
        {
            var map = new Dictionary<int, XElement>();
            foreach (XElement e in root.Elements("Input").Where(o => (int)o.Attribute("Node") == nodeID))
                map[(int)e.Attribute("Res")] = e;
            return map;
        }
    }
}
