/*
 * Shows an XML document as a tree and labels paths through it. Each child of the document element
 * is a section, and its name attribute (portals, product-categories, documents, products or
 * htmltext) picks the formatter for every node beneath it. getCategory finds that section for both
 * BuildTree and GetPath. Formatters build "elementName (value)" labels, strip the MappedString
 * match from most values and take some text from the string resources. Every formatter here
 * returns a default NodeStyle, so each node gets image 0 (bullet_blue) and black text.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using System.Text.RegularExpressions;
using System.ComponentModel;
using FileDialogExtenders;
using GarreLix.Resources.Schema.Properties;

namespace GarreLix.Resources.Schema
{
    [DocumentSchema]
    public class SiteDocuments:ResSchemaXmlStatic
    {
        /// <summary>
        /// Strings load from the "Resources" folder under the application base directory, as in
        /// SchemaFileDlg.
        /// </summary>
        System.Resources.ResourceManager StringRes = System.Resources.ResourceManager.CreateFileBasedResourceManager("GarreLix.Resources.Schema", System.AppDomain.CurrentDomain.BaseDirectory + @"\Resources", null);
        
        public SiteDocuments()
        {
            InitializeComponent();
        }

		private void InitializeComponent() 
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SiteDocuments));
            this.SuspendLayout();
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.Images.SetKeyName(0, "bullet_blue.png");
            this.imageList1.Images.SetKeyName(1, "shape_group.png");
            this.imageList1.Images.SetKeyName(2, "anchor.png");
            // 
            // SiteDocuments
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.Name = "SiteDocuments";
            this.ResumeLayout(false);
		}

        override public string ShortName { get { return "MELMEVIK Documents"; } }

        override public string Description { get { return "Schema for GarreLix Website Documents."; } }

        override protected string SchemaExt { get { return ".xml"; } }

        /// <summary>
        /// Each element's tree node keeps its XmlNode in Tag. A section name outside the switch
        /// gives the label "??".
        /// </summary>
        override protected void BuildTree(XmlNode node, TreeNode tn)
        {
            List<TreeNode> ltn = new List<TreeNode>();
            foreach (XmlNode c in node)
            {
                if (c.NodeType == XmlNodeType.Element)
                {
                    // Only when tn is null are "index" elements left out; deeper down they get a
                    // node like any other.
                    if ( tn == null && c.LocalName == "index") continue;
                    TreeNode ctn = new TreeNode(); 
                    string category = getCategory(c);
                    NodeStyle ns = new NodeStyle();
                    switch (category)
                    {
                        case "portals":
                            ctn.Text = PortalNode(c, out ns);
                            break;
                        case "product-categories":
                            ctn.Text = ProdCategNode(c, out ns);
                            break;
                        case "documents":
                            ctn.Text = DocNode(c, out ns);
                            break;
                        case "products":
                            ctn.Text = ProdNode(c, out ns);
                            break;
                        case "htmltext":
                            ctn.Text = HtmlTextNode(c, out ns);
                            break;
                        default:
                            ctn.Text = "??";
                            break;
                    }
                    ctn.ImageIndex = ns.img;
                    ctn.ForeColor = ns.color;
                    ctn.Tag = c;
                    ltn.Add(ctn);
                }
            }
            AddChildNodes(tn, ltn);
        }

        /// <summary>
        /// Climbs until the parent is the document element and returns that ancestor's name
        /// attribute; a top-level element returns its own. The node must lie below the document
        /// element, and the section must carry a name attribute, or Value throws
        /// NullReferenceException.
        /// </summary>
        string getCategory(XmlNode node)
        {
            XmlNode parent = node.ParentNode;
            while (parent != this.sdoc.DocumentElement)
            {
                node = parent;
                parent = node.ParentNode;
            }
            return node.Attributes["name"].Value;
        }
        
        /// <summary>
        /// One formatter, chosen from the starting node's section, labels the node and every
        /// ancestor up to the section element. nodes and path stay the same length, with index 0 as
        /// the starting node. Example: price type "retail" in product name "Desk" in a top-level
        /// group name "products" gives {"price (retail)", "product (Desk)", "group"}, with no
        /// MappedString match. An unknown section returns two empty arrays.
        /// </summary>
        protected override string[] GetPath(XmlNode node, out XmlNode[] nodes)
        {
            string category = getCategory(node);
            List<string> path = new List<string>();
            List<XmlNode> xnl = new List<XmlNode>();
            nodemarker nm = null;
            xnl.Add(node);
            NodeStyle ns;
            switch (category)
            {
                case "portals":
                    nm = PortalNode;
                    break;
                case "product-categories":
                    nm = ProdCategNode;
                    break;
                case "documents":
                    nm = DocNode;
                    break;
                case "products":
                    nm = ProdNode;
                    break;
                case "htmltext":
                    nm = HtmlTextNode;
                    break;
                default:
                    nm = null;
                    break;
            }
            if (nm == null)
            {
                nodes = new XmlNode[] { };
                return new string[] { };
            }
            path.Add(nm(node, out ns));
            while (node != this.sdoc.DocumentElement)
            {
                node = node.ParentNode;
                // continue re-tests the loop condition, so the document element ends the walk
                // without a label.
                if (node == this.sdoc.DocumentElement) continue;
                path.Add(nm(node, out ns));
                xnl.Add(node);
            }
            nodes = xnl.ToArray();
            return path.ToArray();
        }

        /// <summary>
        /// Needs a name attribute. A top-level element shows the bare name; a nested one shows
        /// "elementName (name)".
        /// </summary>
        private string PortalNode(XmlNode node, out NodeStyle style)
        {
            style = new NodeStyle();    
            string nodename = node.Attributes["name"].Value;
            Match m = MappedString.Match(nodename);
            if (m.Success) nodename = nodename.Substring(m.Value.Length);
            if (node.ParentNode != sdoc.DocumentElement) nodename = node.LocalName + " (" + nodename + ")";
            return nodename;
        }

        private string ProdCategNode(XmlNode node, out NodeStyle style)
        {
            style = new NodeStyle();
            // An element whose local name equals this resource string is labelled with its
            // contextId, used without stripping. Any other element is handled as in PortalNode.
            if (node.LocalName == StringRes.GetString("72ef185c-1577-b764-f43c-497dc507aeab"))
                return node.LocalName + " (" + node.Attributes["contextId"].Value + ")";
            string nodename = node.Attributes["name"].Value;
            Match m = MappedString.Match(nodename);
            if (m.Success) nodename = nodename.Substring(m.Value.Length);
            if (node.ParentNode != sdoc.DocumentElement) nodename = node.LocalName + " (" + nodename + ")";
            return nodename;
        }

        /// <summary>
        /// "authors" and "dates" show the bare element name, and date, author and affiliate add a
        /// value. Unlike PortalNode, the value is wrapped at any depth. Other names go to
        /// docCommon.
        /// </summary>
        private string DocNode(XmlNode node, out NodeStyle style)
        {
            string name = node.LocalName;
            style = new NodeStyle();
            switch (node.LocalName)
            {
                case "authors":
                case "dates":
                    break;
                case "date":
                    string ns = node.Attributes["value"].Value;
                    Match m = MappedString.Match(ns);
                    if (m.Success) ns = ns.Substring(m.Value.Length);
                    // The date is parsed with the current culture, a time with an offset is turned
                    // into UTC, and it is shown in RFC1123 form, for example
                    // "Tue, 01 Jan 2013 00:00:00 GMT". Unparsable text throws FormatException.
                    name = name + " (" + DateTime.Parse(ns, null, System.Globalization.DateTimeStyles.AdjustToUniversal).ToString("r") + ")";
                    break;
                case "author":
                    string ns1 = node.Attributes["name"].Value;
                    Match m1 = MappedString.Match(ns1);
                    if (m1.Success) ns1 = ns1.Substring(m1.Value.Length);
                    name = name + " (" + ns1 + ")";
                    break;
                case "affiliate":
                    // affiliate reads the element's text content, not an attribute.
                    string ns2 = node.InnerText;
                    Match m2 = MappedString.Match(ns2);
                    if (m2.Success) ns2 = ns2.Substring(m2.Value.Length);
                    name = name + " (" + ns2 + ")";
                    break;
                default:
                    return docCommon(node, out style);
            }
            return name;
        }

        /// <summary>
        /// "child" shows its count attribute as is, with no MappedString stripping. family,
        /// filePath, parent and childs show only the element name, and unknown names go to
        /// docCommon.
        /// </summary>
        private string ProdNode(XmlNode node, out NodeStyle style)
        {
            string name = node.LocalName;
            style = new NodeStyle();
            switch (node.LocalName)
            {
                case "price":
                    string ns = node.Attributes["type"].Value;
                    Match m = MappedString.Match(ns);
                    if (m.Success) ns = ns.Substring(m.Value.Length);
                    name = name + " (" + ns + ")";
                    break;
                case "producer":
                case "product":
                    string ns1 = node.Attributes["name"].Value;
                    Match m1 = MappedString.Match(ns1);
                    if (m1.Success) ns1 = ns1.Substring(m1.Value.Length);
                    name = name + " (" + ns1 + ")";
                    break;
                case "child":
                    name = name + " (" + node.Attributes["count"].Value + ")";
                    break;
                case "family":
                case "filePath":
                case "parent":
                case "childs":
                    break;
                default:
                    return docCommon(node, out style);
            }
            return name;
        }

        /// <summary>
        /// render shows its desktop-uri attribute verbatim, with no stripping. Every other name
        /// falls back to docCommon.
        /// </summary>
        private string HtmlTextNode(XmlNode node, out NodeStyle style)
        {
            string name = node.LocalName;
            style = new NodeStyle();
            switch (node.LocalName)
            {
                case "render":
                    string ns = node.Attributes["desktop-uri"].Value;
                    name = name + " (" + ns + ")";
                    break;
                default:
                    return docCommon(node, out style);
            }
            return name;
        }

        /// <summary>
        /// Shared fallback for documents, products and htmltext. A name it does not handle keeps
        /// its bare local name. Attributes named below must exist, except name on header and
        /// category.
        /// </summary>
        private string docCommon(XmlNode node, out NodeStyle style)
        {
            string name = node.LocalName;
            style = new NodeStyle();
            switch (node.LocalName)
            {
                case "header":
                    name = StringRes.GetString("121297dc-a1a6-fd1d-59e0-63d0bb0c0775") + name;
                    // goto shares category's name handling, so a header named "Intro" becomes the
                    // resource prefix plus "header (Intro)".
                    goto case "category";
                case "category":
                    if (node.Attributes["name"] != null)
                    {
                        string ns = node.Attributes["name"].Value;
                        Match m = MappedString.Match(ns);
                        if (m.Success) ns = ns.Substring(m.Value.Length);
                        name = name + " (" + ns + ")";
                    }
                    break;
                case "context":
                    // An empty contextId is shown as a resource string in the parentheses instead.
                    if (node.Attributes["contextId"].Value == "")
                        name = name + " (" + StringRes.GetString("7f78f618-e332-abc8-ea3d-abea501c10ed") + ")";
                    else name = name + " (" + node.Attributes["contextId"].Value + ")";
                    break;
                case "article":
                    string ns1 = node.Attributes["title"].Value;
                    Match m1 = MappedString.Match(ns1);
                    if (m1.Success) ns1 = ns1.Substring(m1.Value.Length);
                    name = name + " (" + ns1 + ")";
                    break;
                case "section":
                    string ns2 = node.Attributes["title"].Value;
                    Match m2 = MappedString.Match(ns2);
                    if (m2.Success) ns2 = ns2.Substring(m2.Value.Length);
                    name = name + " (" + ns2 + ")";
                    break;
                case "node":
                    string ns3 = node.Attributes["type"].Value;
                    Match m3 = MappedString.Match(ns3);
                    if (m3.Success) ns3 = ns3.Substring(m3.Value.Length);
                    name = name + " (" + ns3 + ")";
                    break;
                case "ver":
                    string ns4 = node.Attributes["timestamp"].Value;
                    Match m4 = MappedString.Match(ns4);
                    if (m4.Success) ns4 = ns4.Substring(m4.Value.Length);
                    name = name + " (" + ns4 + ")";
                    // checkin must exist. A value of "1" appends a resource string after the
                    // timestamp: timestamp "T1" gives "ver (T1) " followed by that string.
                    if(node.Attributes["checkin"].Value=="1")
                        name = name + " " + StringRes.GetString("4c7e6c24-b0c1-e111-b711-e8bb32f66fca");
                    break;
                default:
                    break;
            }
            return name;
        }   

    }
}
