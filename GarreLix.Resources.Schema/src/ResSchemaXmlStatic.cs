using System;
using System.Collections.Generic;
using System.Xml;
using System.Windows.Forms;
using System.Text.RegularExpressions;

namespace GarreLix.Resources.Schema
{
	/// <summary>
	/// Base of the schema views that show a static XML schema file as a tree: the subclass
	/// labels the nodes (BuildTree) and the path of a node (GetPath), this class loads the file,
	/// fills the children one level ahead and links the path label to the tree.
	/// </summary>
	public class ResSchemaXmlStatic : ResSchemaBase
	{
		/// <summary>
		/// The loaded schema.
		/// </summary>
		protected XmlDocument sdoc;

		/// <summary>
		/// The leading mapped-resource prefix, a braced GUID, that the labels cut off.
		/// </summary>
		protected Regex MappedString = new Regex(@"^\{[0-9A-Fa-f]{8}(-[0-9A-Fa-f]{4}){3}-[0-9A-Fa-f]{12}\}");

		public ResSchemaXmlStatic()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Adds the child tree nodes made for the XML children of node under tn, or at the top of
		/// the tree when tn is null.
		/// </summary>
		protected virtual void BuildTree(XmlNode node, TreeNode tn)
		{
			throw new Exception(StringRes.GetString("275e54fb-3295-7e8b-6614-9c5c5b850c78"));
		}

		/// <summary>
		/// Returns the labels from the node up, leaf first, with the matching nodes in the same
		/// order.
		/// </summary>
		protected virtual string[] GetPath(XmlNode node, out XmlNode[] nodes)
		{
			throw new Exception(StringRes.GetString("275e54fb-3295-7e8b-6614-9c5c5b850c78"));
		}

		protected void AddChildNodes(TreeNode tn, List<TreeNode> nodes)
		{
			if (tn == null) SchemaTree.Nodes.AddRange(nodes.ToArray());
			else tn.Nodes.AddRange(nodes.ToArray());
		}

		/// <summary>
		/// Steps from the node up to the document element: its children are level 1.
		/// </summary>
		protected int getLev(XmlNode node)
		{
			int lev = 0;
			while (node != null && node != sdoc.DocumentElement)
			{
				node = node.ParentNode;
				lev++;
			}
			return lev;
		}

		/// <summary>
		/// Fills the children of a node once, from the XML node in its Tag.
		/// </summary>
		protected override void GetChildren(TreeNode tn)
		{
			if (tn.Nodes.Count == 0) BuildTree(tn.Tag as XmlNode, tn);
		}

		protected override void ClearHists()
		{
			sdoc = null;
			SchemaPath = "";
		}

		/// <summary>
		/// Loads a schema file and shows its top nodes, with their children filled so that the
		/// expand marks show.
		/// </summary>
		public void LoadSchema(string path)
		{
			ResetContent();
			sdoc = new XmlDocument();
			sdoc.Load(path);
			SchemaPath = path;
			BuildTree(sdoc.DocumentElement, null);
			foreach (TreeNode tn in SchemaTree.Nodes)
				GetChildren(tn);
		}

		private void BtnOpenSchema_Click(object sender, EventArgs e)
		{
			SchemaFileDlg dlg = new SchemaFileDlg();
			dlg.DBName = DBName;
			dlg.SchemaExt = SchemaExt;
			dlg.currDir = currDir;
			dlg.MSDialog.InitialDirectory = currDir;
			if (dlg.ShowDialog(this) == DialogResult.OK)
			{
				currDir = dlg.currDir;
				LoadSchema(dlg.SelectedFile);
			}
		}

		private void SchemaTree_AfterSelect(object sender, TreeViewEventArgs e)
		{
			XmlNode[] nodes;
			string[] path = GetPath(e.Node.Tag as XmlNode, out nodes);
			string text = "";
			for (int i = path.Length - 1; i >= 0; i--)
				text += (text == "" ? "" : " > ") + path[i];
			LblPath.Text = text;
			LblPath.Links.Clear();
			int start = 0;
			for (int i = path.Length - 1; i >= 0; i--)
			{
				LblPath.Links.Add(start, path[i].Length, nodes[i]);
				start += path[i].Length + 3;
			}
		}

		private void LblPath_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			TreeNode tn = FindNode(SchemaTree.Nodes, e.Link.LinkData as XmlNode);
			if (tn != null) SchemaTree.SelectedNode = tn;
		}

		private TreeNode FindNode(TreeNodeCollection tnc, XmlNode node)
		{
			foreach (TreeNode tn in tnc)
			{
				if (tn.Tag == node) return tn;
				TreeNode found = FindNode(tn.Nodes, node);
				if (found != null) return found;
			}
			return null;
		}

		private void ChkEnableSchema_CheckedChanged(object sender, EventArgs e)
		{
			if (!SkipImposeSig) Enforced = ChkEnableSchema.Checked;
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.imageList1 = new System.Windows.Forms.ImageList();
			this.SuspendLayout();
			// 
			// imageList1
			// 
			this.imageList1.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
			this.imageList1.ImageSize = new System.Drawing.Size(16, 16);
			this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// SchemaTree
			// 
			this.SchemaTree.ImageList = this.imageList1;
			this.SchemaTree.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.SchemaTree_AfterSelect);
			// 
			// LblPath
			// 
			this.LblPath.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.LblPath_LinkClicked);
			// 
			// BtnOpenSchema
			// 
			this.BtnOpenSchema.Click += new System.EventHandler(this.BtnOpenSchema_Click);
			// 
			// ChkEnableSchema
			// 
			this.ChkEnableSchema.CheckedChanged += new System.EventHandler(this.ChkEnableSchema_CheckedChanged);
			// 
			// ResSchemaXmlStatic
			// 
			this.Name = "ResSchemaXmlStatic";
			this.ResumeLayout(false);
		}
		#endregion

		private System.Resources.ResourceManager StringRes = System.Resources.ResourceManager.CreateFileBasedResourceManager("GarreLix.Resources.Schema", System.AppDomain.CurrentDomain.BaseDirectory + @"\Resources", null);
		protected System.Windows.Forms.ImageList imageList1;
	}
}
