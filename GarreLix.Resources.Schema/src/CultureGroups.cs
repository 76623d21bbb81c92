/*
 * Shows an XML document as a tree of labelled nodes and finds the chain of labels from any node up
 * to the document element. BuildTree and GetPath both rely on getMaker, which picks a label
 * formatter by element name. "Childs" elements get no tree node and no label of their own; their
 * children hang from the wrapper's parent instead. Each formatter strips the MappedString match
 * from the value it reads. A node not directly under the document element is shown as "ElementName
 * (value)".
 */
using System.Collections.Generic;
using System.Xml;
using System.Windows.Forms;
using System.Drawing;
using System.Text.RegularExpressions;
using System.ComponentModel;
using FileDialogExtenders;
using GarreLix.Resources.Schema.Properties;

namespace GarreLix.Resources.Schema
{
    [DocumentSchema]
    public class CultureGroups : ResSchemaXmlStatic
    {
        public CultureGroups()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CultureGroups));
            this.SuspendLayout();
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.Images.SetKeyName(0, "bullet_blue.png");
            this.imageList1.Images.SetKeyName(1, "chart_organisation_add.png");
            this.imageList1.Images.SetKeyName(2, "user.png");
            this.imageList1.Images.SetKeyName(3, "email_go.png");
            this.imageList1.Images.SetKeyName(4, "bullet_green.png");
            this.imageList1.Images.SetKeyName(5, "script.png");
            // 
            // CultureGroups
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.Name = "CultureGroups";
            this.ResumeLayout(false);
        }

        override public string ShortName { get { return "MELMEVIK Culture Context"; } }

        override public string Description { get { return "Schema for GarreLix Culture Context."; } }

        override protected string SchemaExt { get { return ".xcache"; } }

        /// <summary>
        /// Non-element children are ignored, and each new tree node keeps its XmlNode in Tag. A
        /// "Childs" element is recursed into with the same tn, so its children reach AddChildNodes
        /// in their own batch, ahead of the siblings collected here.
        /// </summary>
        override protected void BuildTree(XmlNode node, TreeNode tn)
        {
            List<TreeNode> ltn = new List<TreeNode>();
            foreach (XmlNode c in node.ChildNodes)
            {
                if (c.NodeType == XmlNodeType.Element)
                {
                    if (c.LocalName == "Childs")
                    {
                        BuildTree(c, tn);
                        continue;
                    }
                    TreeNode ctn = new TreeNode();
                    nodemarker nm = getMaker(c, null);
                    NodeStyle ns;
                    ctn.Text = nm(c, out ns);
                    ctn.ImageIndex = ns.img;
                    ctn.Tag = c;
                    ltn.Add(ctn);
                }
            }
            AddChildNodes(tn, ltn);
        }

        /// <summary>
        /// Labels run from the given node upward, skipping "Childs" and the document element. An
        /// element whose name getMaker does not know adds neither a label nor a node, so path and
        /// nodes keep equal length. Example: a Role with text "Lead" sits inside Childs, inside a
        /// top-level Group with ResourceID "Sales". With no MappedString match, this gives {"Role
        /// (Lead)", "Sales"}.
        /// </summary>
        override protected string[] GetPath(XmlNode node, out XmlNode[] nodes)
        {
            List<string> path = new List<string>();
            List<XmlNode> xmlnodes = new List<XmlNode>();
            NodeStyle ns;
            nodemarker nm = getMaker(node, xmlnodes);
            if (nm != null) path.Add(nm(node, out ns));
            while (node != this.sdoc.DocumentElement)
            {
                node = node.ParentNode;
                // continue re-tests the loop condition, so reaching the document element ends the
                // walk without labelling it.
                if (node.LocalName == "Childs" || node == this.sdoc.DocumentElement) continue;
                nm = getMaker(node, xmlnodes);
                if (nm != null) path.Add(nm(node, out ns));
            }
            nodes = xmlnodes.ToArray();
            return path.ToArray();
        }

        /// <summary>
        /// When xnl is given, the node is recorded only if a formatter is found. Unknown names
        /// return null and are left out, which keeps GetPath's two lists in step.
        /// </summary>
        private nodemarker getMaker(XmlNode node, List<XmlNode> xnl)
        {
            nodemarker marker = null;
            switch (node.LocalName)
            {
                case "Group":
                    marker = GroupNode;
                    if (xnl != null) xnl.Add(node);
                    break;
                case "Info":
                case "Policy":
                    marker = PolicyNode;
                    if (xnl != null) xnl.Add(node);
                    break;
                case "Email":
                case "Role":
                case "Name":
                case "NickName":
                case "GID":
                    marker = NameNode;
                    if (xnl != null) xnl.Add(node);
                    break;
                case "Admin":
                    marker = EmptyNode;
                    if (xnl != null) xnl.Add(node);
                    break;
                default:
                    break;
            }
            return marker;
        }

        /// <summary>
        /// Reading Value throws NullReferenceException if ResourceID is missing. Substring drops as
        /// many leading characters as the match is long.
        /// </summary>
        private string GroupNode(XmlNode node, out NodeStyle style)
        {
            style = new NodeStyle();
            style.img = 1;
            string nodename = node.Attributes["ResourceID"].Value;
            Match m = MappedString.Match(nodename);
            if (m.Success) nodename = nodename.Substring(m.Value.Length);
            if (node.ParentNode != sdoc.DocumentElement) nodename = node.LocalName + " (" + nodename + ")";
            return nodename;
        }

        /// <summary>
        /// Without a Brief attribute, the label is the bare element name; both branches use image 5
        /// (script).
        /// </summary>
        private string PolicyNode(XmlNode node, out NodeStyle style)
        {
            style = new NodeStyle();
            if (node.Attributes["Brief"] != null)
            {
                string nodename = node.Attributes["Brief"].Value;
                Match m = MappedString.Match(nodename);
                if (m.Success) nodename = nodename.Substring(m.Value.Length);
                if (node.ParentNode != sdoc.DocumentElement) nodename = node.LocalName + " (" + nodename + ")";
                style.img = 5;
                return nodename;
            }
            style.img = 5;
            return node.LocalName;
        }

        /// <summary>
        /// InnerText joins the text of any child elements. Email gets image 3 (email_go), the other
        /// names image 4 (bullet_green).
        /// </summary>
        private string NameNode(XmlNode node, out NodeStyle style)
        {
            style = new NodeStyle();
            string nodename = node.InnerText;
            Match m = MappedString.Match(nodename);
            if (m.Success) nodename = nodename.Substring(m.Value.Length);
            if (node.ParentNode != sdoc.DocumentElement) nodename = node.LocalName + " (" + nodename + ")";
            if (node.LocalName == "Email") style.img = 3;
            else style.img = 4;
            return nodename;
        }

        /// <summary>
        /// getMaker sends only "Admin" here, so image 2 (user) is the one used.
        /// </summary>
        private string EmptyNode(XmlNode node, out NodeStyle style)
        {
            style = new NodeStyle();
            if (node.LocalName != "Admin") style.img = 4;
            else style.img = 2;
            return node.LocalName;
        }
    }
}
