using System.Collections.Generic;
using System.Xml;
using Beldevo.Brabetra.Stock;

namespace Beldevo.Brabetra.Jdf
{
    /// <summary>
    /// The resources of a node's job ticket as the platform submits it: the ResourcePool under the
    /// root, the ResourceLinkPool in the JDF element inside it. The pages come in the run list
    /// in_Page, the marks in in_Mark; the imposition writes out_Mark and the Layout out_Layout.
    /// </summary>
    public class JdfXML
    {
        public JdfXML(XmlElement root)
        {
            Root = root;
        }

        public XmlElement Root { get; private set; }

        public XmlElement ResourcePool
        {
            get { return Root.SelectSingleNode("ResourcePool") as XmlElement; }
        }

        public XmlElement ReslinkPool
        {
            get { return Root.SelectSingleNode("JDF/ResourceLinkPool") as XmlElement; }
        }

        XmlElement Resource(string name, string id)
        {
            return Root.SelectSingleNode(string.Format("ResourcePool/{0}[@ID='{1}']", name, id)) as XmlElement;
        }

        public XmlElement InputDoc
        {
            get { return Resource("RunList", "in_Page"); }
        }

        public XmlElement InputMark
        {
            get { return Resource("RunList", "in_Mark"); }
        }

        public XmlElement OutputMark
        {
            get { return Resource("RunList", "out_Mark"); }
        }

        public XmlElement OutputLayout
        {
            get { return Resource("Layout", "out_Layout"); }
        }

        /// <summary>A new run list in the pool, and its link (output for an ID starting with "out_", else input).</summary>
        public XmlElement CreateRunlist(string id, string status, string resClass)
        {
            return Create("RunList", id, status, resClass);
        }

        public XmlElement CreateLayout(string id, string status, string resClass)
        {
            return Create("Layout", id, status, resClass);
        }

        XmlElement Create(string name, string id, string status, string resClass)
        {
            XmlDocument doc = Root.OwnerDocument;
            XmlElement pool = ResourcePool;
            if (pool == null)
                pool = (XmlElement)Root.PrependChild(doc.CreateElement("ResourcePool"));
            XmlElement res = doc.CreateElement(name);
            res.SetAttribute("ID", id);
            res.SetAttribute("Status", status);
            res.SetAttribute("Class", resClass);
            pool.AppendChild(res);
            XmlElement link = doc.CreateElement(name + "Link");
            link.SetAttribute("rRef", id);
            link.SetAttribute("Usage", id.StartsWith("out_") ? "output" : "input");
            ReslinkPool.AppendChild(link);
            return res;
        }

        /// <summary>Removes the Layout out_Layout and its link.</summary>
        public void DeleteLayout()
        {
            XmlElement layout = OutputLayout;
            if (layout != null)
                layout.ParentNode.RemoveChild(layout);
            XmlNode link = ReslinkPool.SelectSingleNode("LayoutLink[@rRef='out_Layout']");
            if (link != null)
                link.ParentNode.RemoveChild(link);
        }
    }
}

namespace Beldevo.Brabetra.JTP.JDF
{
    /// <summary>A face and the name it is grouped by.</summary>
    public class f<T, N>
    {
        public f(T face, N name)
        {
            Face = face;
            Name = name;
        }

        public T Face { get; private set; }

        public N Name { get; private set; }
    }
}

namespace Beldevo.Brabetra.Stock
{
    /// <summary>Surfaces of one signature of one node are equal.</summary>
    public class SurfaceGroupBySig : IEqualityComparer<SurfaceID>
    {
        public static readonly SurfaceGroupBySig Value = new SurfaceGroupBySig();

        public bool Equals(SurfaceID x, SurfaceID y)
        {
            return x.NodeID == y.NodeID && x.SigNo == y.SigNo;
        }

        public int GetHashCode(SurfaceID obj)
        {
            return obj.NodeID * 397 ^ obj.SigNo;
        }
    }
}
