/*
 * Copies attributes from the XML nodes of an imposition template into a string dictionary. LoadXML
 * copies a node's own attributes, and the two LoadChildren methods read a value out of child
 * elements: a CalcValue attribute taken directly, or an idref resolved by the depth-first id
 * search SearchAttribute. The per-kind Load methods combine these steps. They write into one
 * shared dictionary and overwrite existing keys, so a later step wins over an earlier one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Beldevo.Brabetra.Impo
{
    public static class PropXML
    {
        //
        //将XML节点属性添加到Property
        //
        public static void LoadXML(XNode node, Dictionary<string, string> prop)
        {
            // The cast throws InvalidCastException for a non-element node and
            // NullReferenceException at Attributes() for null; this holds for every method here.
            XElement node1 = (XElement)node;
            foreach (XAttribute att in node1.Attributes())
                if (att.Name.ToString() != "id") 
                    prop[att.Name.ToString()] = att.Value;
        }
        public static void LoadAttributeXML(XNode node,string[] attri, Dictionary<string, string> prop)
        {
            XElement node1 = (XElement)node;
            foreach (XAttribute att in node1.Attributes())
                if (attri.Contains(att.Name.ToString()))
                    prop[att.Name.ToString()] = att.Value;
        }
        /// <summary>
        /// Depth-first search for the element whose id equals idref, checking the node itself
        /// first. It returns that element's Value, or CalcValue if Value is absent. For example,
        /// with &lt;A&gt;&lt;B id="w" CalcValue="12"/&gt;&lt;/A&gt;, SearchAttribute(A, "w")
        /// reaches leaf B and returns "12".
        /// </summary>
        public static string SearchAttribute(XNode node, string idref)
        {
            XAttribute attr = ((XElement)node).Attribute("id");
            string value = null;
            if (attr != null && attr.Value == idref)
            {
                if (((XElement)node).Attribute("Value") != null)
                    return ((XElement)node).Attribute("Value").Value;
                else if (((XElement)node).Attribute("CalcValue") != null)
                    return ((XElement)node).Attribute("CalcValue").Value;
            }
            foreach (XElement xele1 in ((XElement)node).Elements())
            {
                // A child with children is searched recursively, and that call checks the child's
                // own id first. A childless child is checked here directly.
                if (xele1.Elements().Count() > 0)
                {
                    value = SearchAttribute(xele1, idref);
                    if(value != null)
                        break;
                }
                else
                {
                    attr = xele1.Attribute("id");
                    if (attr != null && attr.Value == idref)
                    {
                        // On a leaf match "Value" is read, else "CalcValue"; with neither, the
                        // search goes on.
                        if (xele1.Attribute("Value") != null)
                            return xele1.Attribute("Value").Value;
                        else if (xele1.Attribute("CalcValue") != null)
                            return xele1.Attribute("CalcValue").Value;
                    }
                }
            }
            // Null when no matching element carries Value or CalcValue.
            return value;
        }
        /// <summary>
        /// The order matters because the lookups below take the first of these names found under a
        /// child.
        /// </summary>
        public static string[] ImposeValues = new string[]{
                                        "FixedValue",
                                        "ColumnGutterMargin",
                                        "CompoundValue",
                                        "ImposeColumnPosition",
                                        "ImposeRowPosition",
                                        "ImposePageHeight",
                                        "ImposePageWidth",
                                        "PageBleedValue",
                                        "RowGutterMargin",
                                        "ScaledValue",
                                        "SheetElementHeightValue",
                                        "SheetElementWidthValue",
                                        "SheetElementXOffsetValue",
                                        "SheetElementYOffsetValue",
                                        "ElementHeightValue",
                                        "ElementWidthValue"
                                        };
        /// <summary>
        /// For each name, reads child &lt;name&gt; and the first ImposeValues element under it. The
        /// child &lt;name&gt; must exist, because Element(name) returning null makes the chained
        /// call throw.
        /// </summary>
        public static void LoadChildrenAttribute(XNode node, string[] elementnames, Dictionary<string, string> prop)
        {
            XElement node1 = (XElement)node;
            XElement propnode = null;
            foreach (string name in elementnames)
            {
                foreach (string value in ImposeValues)
                {
                    propnode = node1.Element(name).Element(value);
                    if (propnode != null)
                        break;
                }
                if (propnode != null)
                {
                    if (propnode.Attribute("CalcValue") != null)
                    {
                        prop[name] = propnode.Attribute("CalcValue").Value;
                    }
                    else
                    {
                        // Without CalcValue, the idref attribute is required. It is resolved from
                        // node.Parent downward, and if no match is found, null is stored under the
                        // name.
                        prop[name] = SearchAttribute(node.Parent, propnode.Attribute("idref").Value);
                    }
                }
            }
        }
        /// <summary>
        /// Walks every direct child. JobResource attributes are copied as they are. Part sets the
        /// part name. Every child other than Part and Parent is read like LoadChildrenAttribute and
        /// keyed by the child's own element name.
        /// </summary>
        public static void LoadChildrenAttributes(XNode node, Dictionary<string, string> prop)
        {
            XElement node1 = (XElement)node;
            XElement propnode = null;
            // A JobResource child also reaches the value lookup below, because the else-if only
            // excludes Part and Parent.
            foreach (XElement xele in ((XElement)node).Elements())
            {
                if (xele.Name.ToString() == "JobResource")
                {
                    foreach (XAttribute att in xele.Attributes())
                    {
                        prop[att.Name.ToString()] = att.Value;
                    }
                }
                if (xele.Name.ToString() == "Part")
                {
                    XAttribute attr = xele.Attribute("Name");
                    if (attr == null)
                    {
                        // A Part with no Name is resolved by idref, searching from the grandparent
                        // of node.
                        XNode noderef = SearchGutter(node.Parent.Parent, xele.Attribute("idref").Value.ToString());
                        attr = ((XElement)noderef).Attribute("Name");
                    }
                    // When neither the Part nor the element it references has a Name, the part
                    // name is "A1".
                    if (attr == null)
                        prop[PropName.PartName.ToString()] = "A1";
                    else
                        prop[PropName.PartName.ToString()] = attr.Value;
                }
                else if (xele.Name.ToString() != "Parent")
                {
                    foreach (string value in ImposeValues)
                    {
                        // The inner loop reassigns propnode for each child, so a child with no
                        // listed value element leaves it null and is skipped.
                        propnode = xele.Element(value);
                        if (propnode != null)
                            break;
                    }
                    if (propnode != null)
                    {
                        if (propnode.Attribute("CalcValue") != null)
                        {
                            prop[xele.Name.ToString()] = propnode.Attribute("CalcValue").Value;
                        }
                        else
                        {
                            // For example, a child <Width><FixedValue CalcValue="210"/></Width>
                            // stores prop["Width"] = "210".
                            prop[xele.Name.ToString()] = SearchAttribute(node.Parent, propnode.Attribute("idref").Value);
                        }
                    }
                }
            }
        }
        public static void LoadTemplateXML(XNode node, Dictionary<string, string> prop)
        {
            LoadXML(node, prop);
        }
        /// <summary>
        /// Copies only the listed attributes under a prefixed key, so a Width attribute read with
        /// prefix "Paper" becomes "PaperWidth".
        /// </summary>
        public static void LoadRenameAttributeXML(XNode node, string[] attri, string prefixattri, Dictionary<string, string> prop)
        {
            XElement node1 = (XElement)node;
            foreach (XAttribute att in node1.Attributes())
                if (attri.Contains(att.Name.ToString()))
                    prop[prefixattri + att.Name.ToString()] = att.Value;
        }
        public static void LoadSheetXML(XNode node, Dictionary<string, string> prop)
        {
            //1、SheetElement为plate
            XElement node2 = ((XElement)node).Element("RootElement").Element("Plate");
            XElement paper;
            if (node2 != null)
            {
                // Width and Height come from the plate's Media here and from the paper's Stock in
                // the other branch. The LoadXML calls that follow overwrite them if paper or node
                // carries the same attribute.
                LoadAttributeXML(node2, new string[] { "Enabled" }, prop);
                XElement media = node2.Element("Media");
                LoadAttributeXML(media, new string[] { "Width", "Height" }, prop);
                paper = node2.Element("ChildElements").Element("Paper");
            }
            //2、Sheet可以只有paper，不需要plate
            else
            {
                // Enabled holds the string "false" when there is no plate. It is overwritten if
                // paper or node has an Enabled attribute.
                prop["Enabled"] = "false";
                paper = ((XElement)node).Element("RootElement").Element("Paper");
                XElement Stock1 = paper.Element("Stock");
                LoadAttributeXML(Stock1, new string[] { "Width", "Height" }, prop);
            }
            LoadXML(paper, prop);
            // The sheet's own attributes are loaded after the paper's, so on a shared name the
            // sheet's value wins.
            LoadXML(node, prop);
            XElement Stock = paper.Element("Stock");
            LoadRenameAttributeXML(Stock, new string[] { "Width", "Height" }, "Paper", prop);

            // Paper must have XOffset and YOffset children, or LoadChildrenAttribute throws.
            LoadChildrenAttribute(paper, new string[] { "XOffset", "YOffset" }, prop);
        }
        public static void LoadGroupXML(XNode node, Dictionary<string, string> prop)
        {
            LoadXML(node, prop);
            LoadChildrenAttribute(node, new string[] { "XOffset", "YOffset" }, prop);
        }
        public static void LoadImposeXML(XNode node, Dictionary<string, string> prop)
        {
            LoadXML(node, prop);
            // ImposeCreationParams is required, and its attributes overwrite same-named attributes
            // of the impose node.
            LoadXML(((XElement)node).Element("ImposeCreationParams"), prop);
            LoadChildrenAttribute(node, new string[] { "XOffset", "YOffset" }, prop);
        }
        public static void LoadPageXML(XNode node, Dictionary<string, string> prop)
        {
            LoadXML(node, prop);
            // All eight listed children must be present under the page node.
            LoadChildrenAttribute(node, new string[] { "Width","Height","XOffset", "YOffset","BottomBleed","TopBleed","LeftBleed","RightBleed"}, prop);
        }
        public static void LoadFreePageXML(XNode node, Dictionary<string, string> prop)
        {
            LoadXML(node, prop);
            LoadChildrenAttribute(node, new string[] { "Width", "Height", "XOffset", "YOffset", "BottomBleed", "TopBleed", "LeftBleed", "RightBleed" }, prop);
        }
        public static void LoadPageContent(XNode node, Dictionary<string, string> prop)
        {
            LoadXML(node, prop);
            LoadChildrenAttributes(node, prop);
        }
        public static void LoadCrossMarkXML(XNode node, Dictionary<string, string> prop)
        {
            LoadXML(node, prop);
            LoadChildrenAttributes(node, prop);
        }
        public static void LoadMarkXML(XNode node, Dictionary<string, string> prop)
        {
            LoadXML(node, prop);
            LoadChildrenAttributes(node, prop);
        }
        /// <summary>
        /// Uses the same traversal as SearchAttribute but returns the matching element itself, or
        /// null when no id matches.
        /// </summary>
        public static XNode SearchGutter(XNode node, string idref)
        {
            XAttribute attr = ((XElement)node).Attribute("id");
            XNode valuebox = null;
            if (attr != null && attr.Value == idref)
            {
                return node;
            }
            foreach (XElement xele1 in ((XElement)node).Elements())
            {
                if (xele1.Elements().Count() > 0)
                {
                    valuebox = SearchGutter(xele1, idref);
                    if (valuebox != null)
                        break;
                }
                else
                {
                    attr = xele1.Attribute("id");
                    if (attr != null && attr.Value == idref)
                    {
                        return xele1;
                    }
                }
            }
            return valuebox;
        }
        /// <summary>
        /// An element with an idref is replaced by its target, found from node's grandparent. The
        /// return value is the element whose attributes were loaded. If no target is found, noderef
        /// is null and LoadXML throws.
        /// </summary>
        public static XNode LoadGutterXML(XNode node, Dictionary<string, string> prop)
        {
            XElement node1 = (XElement)node;
            if (node1.Attribute("idref") != null)
            {
                XNode noderef = SearchGutter(node.Parent.Parent, node1.Attribute("idref").Value.ToString());
                LoadXML(noderef, prop);
                LoadChildrenAttributes(noderef, prop);
                return noderef;
            }
            else
            {
                LoadXML(node, prop);
                LoadChildrenAttributes(node, prop);
                return node;
            }
        }
       
    }
}
