/*
 * Shows a geo-region XML document as a tree. BuildTree turns each element child of a node into a
 * tree node labelled by RegionNode, and GetPath walks from a node up through its ancestors with
 * the same labeller. Both use RegionNode for labels, so tree text and path text agree. Each tree
 * node keeps its XmlNode in Tag, which links a tree node back to the document.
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
    public class GeoRegions : ResSchemaXmlStatic
    {
        public GeoRegions()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GeoRegions));
            this.SuspendLayout();
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.Images.SetKeyName(0, "flag_blue.png");
            this.imageList1.Images.SetKeyName(1, "house.png");
            this.imageList1.Images.SetKeyName(2, "bullet_blue.png");
            // 
            // GeoRegions
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.Name = "GeoRegions";
            this.ResumeLayout(false);
        }

        override public string ShortName { get { return "Geo Regions"; } }

        override public string Description { get { return "Schema for GarreLix Geo Regions."; } }

        override protected string SchemaExt { get { return ".xml"; } }

        /// <summary>
        /// Only element children become tree nodes; text and comment nodes are skipped. This method
        /// does not recurse, so it builds one level per call.
        /// </summary>
        override protected void BuildTree(XmlNode node, TreeNode tn)
        {
            List<TreeNode> ltn = new List<TreeNode>();
            foreach (XmlNode c in node.ChildNodes)
            {
                if (c.NodeType == XmlNodeType.Element)
                {
                    // At the top level, the "index" element is left out of the tree.
                    if (tn == null && c.LocalName == "index") continue;
                    TreeNode ctn = new TreeNode();
                    NodeStyle ns;
                    ctn.Text = RegionNode(c, out ns);
                    ctn.ImageIndex = ns.img;
                    ctn.Tag = c;
                    ltn.Add(ctn);
                }
            }
            // All children of this level are handed over together in a single call.
            AddChildNodes(tn, ltn);
        }

        /// <summary>
        /// Labels and nodes run leaf first; the document element is never included.
        /// </summary>
        override protected string[] GetPath(XmlNode node, out XmlNode[] nodes)
        {
            List<string> path = new List<string>();
            List<XmlNode> xmlnodes = new List<XmlNode>();
            // The start node is recorded before the walk, so nodes[i] matches path[i].
            xmlnodes.Add(node);
            NodeStyle ns;
            path.Add(RegionNode(node, out ns));
            // If the start node is the document element, the loop body never runs. The result is
            // then one label and one node, the document element itself.
            while (node != this.sdoc.DocumentElement)
            {
                node = node.ParentNode;
                if (node == this.sdoc.DocumentElement) continue;
                path.Add(RegionNode(node, out ns));
                xmlnodes.Add(node);
            }
            nodes = xmlnodes.ToArray();
            return path.ToArray();
        }

        private string RegionNode(XmlNode node, out NodeStyle style)
        { 
            style = new NodeStyle();
            int lev = getLev(node);
            // Level 1 nodes get image 1; all others get image 2.
            if (lev == 1)
                style.img = 1;
            else
                style.img = 2;
            // Both name and code are required; a missing one throws NullReferenceException.
            string name = node.Attributes["name"].Value;
            string code = node.Attributes["code"].Value;
            Match m = MappedString.Match(code);
            if (m.Success) code = code.Substring(m.Value.Length);
            // The label is "Element (name)", for example "region (North)".
            name = node.LocalName + " (" + name + ")";
            return name;
        }

    }
}
