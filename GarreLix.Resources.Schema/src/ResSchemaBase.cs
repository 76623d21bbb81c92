/*
 * A Windows Forms user control that serves as the base for schema browser views: a top bar with
 * the impose-schema check box, a hits label and a sources combo, a left strip with open and help
 * icons, and a main area with a path link label over a tree. Every iteration override here throws,
 * as do ClearHists and GetChildren, so derived classes supply them. The tree fills lazily, one
 * level ahead of what the user expands. The current directory is kept per concrete type in a
 * static table on the base class. Relabel reloads captions from a file-based resource set and
 * passes the call on to child controls.
 */
using System;
using System.Windows;
using System.Collections;
using System.Windows.Forms;
using System.ComponentModel;
using GarreLix.Resources.Shared;

namespace GarreLix.Resources.Schema
{
	/// <summary>
	/// Summary description for ResSchemaBase
	/// </summary>
	public class ResSchemaBase : ResIterUIBase
	{
		/*----------------   expanders  ------------------*/ 

		// directory/archive path
		protected string SchemaPath = ""; 

		/// <summary>
		/// True only while the VisibleChanged handler copies base.Enforced into ChkEnableSchema,
		/// marking that change as programmatic rather than a user click.
		/// </summary>
		protected bool SkipImposeSig; 

		/// <summary>
		/// Extension of the schema
		/// </summary>
		protected virtual string SchemaExt
		{
			// Null on this base; derived classes override it to give their extension.
			get {return null; } 
		}

		/*----------------   base  ------------------*/ 

		public override GarreLix.Resources.Shared.ResIteratorType IterType 
		{
			get { return ResIteratorType.SubTypedNamespace; }
		}
		public override string ShortName
		{
			get { return ""; }
		}
		public override string Description
		{
			get { return ""; }
		}
		public override string Filter
		{
			get { return ""; }
			set {}
		}

		protected override ResItemIndex LocalGetFirst()
		{
			// Each Local navigation member on this base throws a localized message looked up by
			// key, so calling any of them here fails.
			throw new Exception(StringRes.GetString("275e54fb-3295-7e8b-6614-9c5c5b850c78"));
		}

		protected override ResItemIndex LocalGetLast()
		{
			throw new Exception(StringRes.GetString("275e54fb-3295-7e8b-6614-9c5c5b850c78"));
		}

		protected override bool LocalStartAt(ref ResItemIndex resid)
		{
			throw new Exception(StringRes.GetString("275e54fb-3295-7e8b-6614-9c5c5b850c78"));
		}

		protected override bool LocalNextItem(out ResItemIndex resid)
		{
			throw new Exception(StringRes.GetString("275e54fb-3295-7e8b-6614-9c5c5b850c78"));
		}

		protected override bool LocalPrevItem(out ResItemIndex resid)
		{
			throw new Exception(StringRes.GetString("275e54fb-3295-7e8b-6614-9c5c5b850c78"));
		}

		protected override bool LocalContains(ResItemIndex resid)
		{
			throw new Exception(StringRes.GetString("275e54fb-3295-7e8b-6614-9c5c5b850c78"));
		}

		/// <summary>
		/// Clears the schema tree and the path, then does the additional resetting required to remove any historical data
		/// </summary>
		public override void ResetContent()
		{
			// The tree and path label are cleared before ClearHists runs; on this base ClearHists
			// throws, so ResetContent fails after the UI is already empty unless it is overridden.
			SchemaTree.Nodes.Clear(); 
			LblPath.Text = ""; 
			ClearHists(); 
		}

		/// <summary>
		/// Perform the derivative classes data resetting
		/// </summary>
		protected virtual void ClearHists()
		{
			throw new Exception(StringRes.GetString("275e54fb-3295-7e8b-6614-9c5c5b850c78"));
		}

		/// <summary>
		/// Fills in the children for the specified TreeNode
		/// </summary>
		protected virtual void GetChildren(TreeNode tn)
		{
			throw new Exception(StringRes.GetString("275e54fb-3295-7e8b-6614-9c5c5b850c78"));
		}

		protected virtual void OnBeforeExpand(object sender, TreeViewCancelEventArgs e)
		{
			// Fills the children of each child, one level ahead, so they show expand marks before
			// they are opened. For example, expanding A with children B and C calls GetChildren(B)
			// and GetChildren(C). This runs on every expansion, so GetChildren sees nodes it may
			// already have filled.
			foreach (TreeNode tn in e.Node.Nodes)
				GetChildren(tn); 
		}

		private void ResSchemaBase_VisibleChanged(object sender, EventArgs e)
		{
			SkipImposeSig = true; 
			ChkEnableSchema.Checked = base.Enforced;
			SkipImposeSig = false; 
		}

		public string currDir
		{
			get 
			{
				// Keyed by the concrete type's full name. With a null or empty table the result is
				// "". With no entry for this type, the first value the Hashtable enumerates is
				// used instead, and that order is not defined.
				if(ResIterUIBase.CurrentDirs == null || ResIterUIBase.CurrentDirs.Count == 0) return ""; 
				if(ResIterUIBase.CurrentDirs[this.GetType().FullName] == null)
				{
					IDictionaryEnumerator ide = ResIterUIBase.CurrentDirs.GetEnumerator(); 
					if(ide.MoveNext()) return ide.Value as string; 
					else return ""; 
				}
				return ResIterUIBase.CurrentDirs[this.GetType().FullName] as string; 
			}
			set 
			{
				// The shared table is created on first assignment.
				if(ResIterUIBase.CurrentDirs == null) ResIterUIBase.CurrentDirs = new Hashtable(); 
				ResIterUIBase.CurrentDirs[this.GetType().FullName] = value; 
			}
		}

		public ResSchemaBase()
		{
			InitializeComponent();

			// Description is virtual, so a derived override runs here before the derived
			// constructor body; on this base it is "".
			toolTip2.SetToolTip(PictHelp, this.Description); 
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Panel TopBarPanel;
		private System.Windows.Forms.Splitter splitter1;
		private System.Windows.Forms.Panel LeftToolsPanel;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Splitter splitter2;
		private System.Windows.Forms.Panel MainPanel;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.TopBarPanel = new System.Windows.Forms.Panel();
			this.label2 = new System.Windows.Forms.Label();
			this.LblMatch = new System.Windows.Forms.Label();
			this.ChkEnableSchema = new System.Windows.Forms.CheckBox();
			this.label1 = new System.Windows.Forms.Label();
			this.splitter3 = new System.Windows.Forms.Splitter();
			this.CmbSchemaSrc = new System.Windows.Forms.ComboBox();
			this.splitter1 = new System.Windows.Forms.Splitter();
			this.splitter4 = new System.Windows.Forms.Splitter();
			this.LeftToolsPanel = new System.Windows.Forms.Panel();
			this.PictHelp = new System.Windows.Forms.PictureBox();
			this.BtnOpenSchema = new System.Windows.Forms.Button();
			this.panel1 = new System.Windows.Forms.Panel();
			this.splitter2 = new System.Windows.Forms.Splitter();
			this.MainPanel = new System.Windows.Forms.Panel();
			this.SchemaTree = new System.Windows.Forms.TreeView();
			this.LblPath = new System.Windows.Forms.LinkLabel();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.toolTip2 = new System.Windows.Forms.ToolTip(this.components);
			this.TopBarPanel.SuspendLayout();
			this.LeftToolsPanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.PictHelp)).BeginInit();
			this.MainPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// TopBarPanel
			// 
			this.TopBarPanel.Controls.Add(this.label2);
			this.TopBarPanel.Controls.Add(this.LblMatch);
			this.TopBarPanel.Controls.Add(this.ChkEnableSchema);
			this.TopBarPanel.Controls.Add(this.label1);
			this.TopBarPanel.Controls.Add(this.splitter3);
			this.TopBarPanel.Controls.Add(this.CmbSchemaSrc);
			this.TopBarPanel.Dock = System.Windows.Forms.DockStyle.Top;
			this.TopBarPanel.Location = new System.Drawing.Point(0, 0);
			this.TopBarPanel.Margin = new System.Windows.Forms.Padding(1);
			this.TopBarPanel.Name = "TopBarPanel";
			this.TopBarPanel.Padding = new System.Windows.Forms.Padding(2);
			this.TopBarPanel.Size = new System.Drawing.Size(717, 23);
			this.TopBarPanel.TabIndex = 0;
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(187, 4);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(35, 17);
			this.label2.TabIndex = 5;
			this.label2.Text = "Hits";
			this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// LblMatch
			// 
			this.LblMatch.BackColor = System.Drawing.SystemColors.ActiveCaptionText;
			this.LblMatch.Location = new System.Drawing.Point(130, 4);
			this.LblMatch.Name = "LblMatch";
			this.LblMatch.Size = new System.Drawing.Size(50, 17);
			this.LblMatch.TabIndex = 4;
			this.LblMatch.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// ChkEnableSchema
			// 
			this.ChkEnableSchema.AutoSize = true;
			this.ChkEnableSchema.Location = new System.Drawing.Point(5, 4);
			this.ChkEnableSchema.Name = "ChkEnableSchema";
			this.ChkEnableSchema.Size = new System.Drawing.Size(102, 17);
			this.ChkEnableSchema.TabIndex = 3;
			this.ChkEnableSchema.Text = "Impose Schema";
			this.ChkEnableSchema.UseVisualStyleBackColor = true;
			// 
			// label1
			// 
			this.label1.Dock = System.Windows.Forms.DockStyle.Right;
			this.label1.Location = new System.Drawing.Point(407, 2);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(123, 19);
			this.label1.TabIndex = 2;
			this.label1.Text = "Schema Sources";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// splitter3
			// 
			this.splitter3.Dock = System.Windows.Forms.DockStyle.Right;
			this.splitter3.Location = new System.Drawing.Point(530, 2);
			this.splitter3.Name = "splitter3";
			this.splitter3.Size = new System.Drawing.Size(3, 19);
			this.splitter3.TabIndex = 1;
			this.splitter3.TabStop = false;
			// 
			// CmbSchemaSrc
			// 
			this.CmbSchemaSrc.Dock = System.Windows.Forms.DockStyle.Right;
			this.CmbSchemaSrc.FormattingEnabled = true;
			this.CmbSchemaSrc.Location = new System.Drawing.Point(533, 2);
			this.CmbSchemaSrc.Name = "CmbSchemaSrc";
			this.CmbSchemaSrc.Size = new System.Drawing.Size(182, 21);
			this.CmbSchemaSrc.TabIndex = 0;
			// 
			// splitter1
			// 
			this.splitter1.Dock = System.Windows.Forms.DockStyle.Top;
			this.splitter1.Location = new System.Drawing.Point(0, 23);
			this.splitter1.Name = "splitter1";
			this.splitter1.Size = new System.Drawing.Size(717, 3);
			this.splitter1.TabIndex = 1;
			this.splitter1.TabStop = false;
			// 
			// splitter4
			// 
			this.splitter4.Dock = System.Windows.Forms.DockStyle.Top;
			this.splitter4.Location = new System.Drawing.Point(3, 35);
			this.splitter4.Name = "splitter4";
			this.splitter4.Size = new System.Drawing.Size(683, 3);
			this.splitter4.TabIndex = 5;
			this.splitter4.TabStop = false;
			// 
			// LeftToolsPanel
			// 
			this.LeftToolsPanel.Controls.Add(this.PictHelp);
			this.LeftToolsPanel.Controls.Add(this.BtnOpenSchema);
			this.LeftToolsPanel.Dock = System.Windows.Forms.DockStyle.Left;
			this.LeftToolsPanel.Location = new System.Drawing.Point(0, 26);
			this.LeftToolsPanel.Name = "LeftToolsPanel";
			this.LeftToolsPanel.Size = new System.Drawing.Size(25, 481);
			this.LeftToolsPanel.TabIndex = 2;
			// 
			// PictHelp
			// 
			this.PictHelp.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.PictHelp.Image = global::GarreLix.Resources.Schema.Properties.Resources.help;
			this.PictHelp.InitialImage = null;
			this.PictHelp.Location = new System.Drawing.Point(6, 460);
			this.PictHelp.Name = "PictHelp";
			this.PictHelp.Size = new System.Drawing.Size(18, 18);
			this.PictHelp.TabIndex = 1;
			this.PictHelp.TabStop = false;
			// 
			// BtnOpenSchema
			// 
			this.BtnOpenSchema.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.BtnOpenSchema.Image = global::GarreLix.Resources.Schema.Properties.Resources.folder;
			this.BtnOpenSchema.Location = new System.Drawing.Point(3, 3);
			this.BtnOpenSchema.Name = "BtnOpenSchema";
			this.BtnOpenSchema.Size = new System.Drawing.Size(20, 20);
			this.BtnOpenSchema.TabIndex = 0;
			this.BtnOpenSchema.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
			this.toolTip1.SetToolTip(this.BtnOpenSchema, "Load schema from source.");
			this.BtnOpenSchema.UseVisualStyleBackColor = true;
			// 
			// panel1
			// 
			this.panel1.Location = new System.Drawing.Point(242, 119);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(200, 100);
			this.panel1.TabIndex = 2;
			// 
			// splitter2
			// 
			this.splitter2.Location = new System.Drawing.Point(25, 26);
			this.splitter2.Name = "splitter2";
			this.splitter2.Size = new System.Drawing.Size(3, 481);
			this.splitter2.TabIndex = 3;
			this.splitter2.TabStop = false;
			// 
			// MainPanel
			// 
			this.MainPanel.Controls.Add(this.SchemaTree);
			this.MainPanel.Controls.Add(this.splitter4);
			this.MainPanel.Controls.Add(this.LblPath);
			this.MainPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.MainPanel.Location = new System.Drawing.Point(28, 26);
			this.MainPanel.Name = "MainPanel";
			this.MainPanel.Padding = new System.Windows.Forms.Padding(3);
			this.MainPanel.Size = new System.Drawing.Size(689, 481);
			this.MainPanel.TabIndex = 4;
			// 
			// SchemaTree
			// 
			this.SchemaTree.BackColor = System.Drawing.Color.WhiteSmoke;
			this.SchemaTree.Dock = System.Windows.Forms.DockStyle.Fill;
			this.SchemaTree.HideSelection = false;
			this.SchemaTree.Location = new System.Drawing.Point(3, 38);
			this.SchemaTree.Margin = new System.Windows.Forms.Padding(2);
			this.SchemaTree.Name = "SchemaTree";
			this.SchemaTree.Size = new System.Drawing.Size(683, 440);
			this.SchemaTree.TabIndex = 1;
			this.SchemaTree.BeforeExpand += new System.Windows.Forms.TreeViewCancelEventHandler(this.OnBeforeExpand);
			// 
			// LblPath
			// 
			this.LblPath.BackColor = System.Drawing.Color.Ivory;
			this.LblPath.Dock = System.Windows.Forms.DockStyle.Top;
			this.LblPath.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.LblPath.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.LblPath.ForeColor = System.Drawing.SystemColors.ControlDark;
			this.LblPath.LinkColor = System.Drawing.Color.DarkGreen;
			this.LblPath.Location = new System.Drawing.Point(3, 3);
			this.LblPath.Name = "LblPath";
			this.LblPath.Size = new System.Drawing.Size(683, 32);
			this.LblPath.TabIndex = 0;
			this.LblPath.VisitedLinkColor = System.Drawing.Color.Blue;
			// 
			// toolTip1
			// 
			this.toolTip1.IsBalloon = true;
			this.toolTip1.ToolTipIcon = System.Windows.Forms.ToolTipIcon.Info;
			this.toolTip1.ToolTipTitle = "Tip";
			// 
			// toolTip2
			// 
			this.toolTip2.IsBalloon = true;
			this.toolTip2.ToolTipIcon = System.Windows.Forms.ToolTipIcon.Info;
			this.toolTip2.ToolTipTitle = "Description";
			// 
			// ResSchemaBase
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.MainPanel);
			this.Controls.Add(this.splitter2);
			this.Controls.Add(this.LeftToolsPanel);
			this.Controls.Add(this.splitter1);
			this.Controls.Add(this.TopBarPanel);
			this.Name = "ResSchemaBase";
			this.Size = new System.Drawing.Size(717, 507);
			this.VisibleChanged += new System.EventHandler(this.ResSchemaBase_VisibleChanged);
			this.TopBarPanel.ResumeLayout(false);
			this.TopBarPanel.PerformLayout();
			this.LeftToolsPanel.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.PictHelp)).EndInit();
			this.MainPanel.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Every localized string and exception message in this control is read from the Resources
		/// folder under the application base directory.
		/// </summary>
		private System.Resources.ResourceManager StringRes = System.Resources.ResourceManager.CreateFileBasedResourceManager("GarreLix.Resources.Schema", System.AppDomain.CurrentDomain.BaseDirectory + @"\Resources",null);
		protected System.Windows.Forms.TreeView SchemaTree;
		protected System.Windows.Forms.LinkLabel LblPath;
		protected System.Windows.Forms.Button BtnOpenSchema;
		private System.Windows.Forms.ToolTip toolTip1;
		private System.Windows.Forms.Splitter splitter3;
		private System.Windows.Forms.Splitter splitter4;
		protected System.Windows.Forms.ComboBox CmbSchemaSrc;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		protected System.Windows.Forms.Label LblMatch;
		protected System.Windows.Forms.CheckBox ChkEnableSchema;
		private PictureBox PictHelp;
		private System.Windows.Forms.ToolTip toolTip2;
		#endregion

		public virtual void Relabel()
		{		
			this.label2.Text = StringRes.GetString("45f99db6-98ae-6b6e-1882-cdc87ad19617"); // "Hits";
			this.ChkEnableSchema.Text = StringRes.GetString("d5a67101-f3b9-f9e4-8cfc-be60a68fb7ae"); // "Impose Schema";
			this.label1.Text = StringRes.GetString("68f56208-310c-5b0b-50da-b4eb8ec86b56"); // "Schema Sources";
			this.toolTip1.ToolTipTitle = StringRes.GetString("122aae12-6058-e301-0745-cb0457586ae3")/*"Tip"*/;
			this.toolTip2.ToolTipTitle = StringRes.GetString("deada7b5-f51a-7dc8-7fd7-97b6245c2a39")/*"Description"*/;
			this.toolTip1.SetToolTip(this.BtnOpenSchema, StringRes.GetString("e99c1a15-217b-a318-7649-d73c93b6dc2d"));

			foreach(Control c in Controls)
			{
				// Only direct children are visited. Controls nested in a panel, such as
				// SchemaTree, are reached only through a Relabel on their parent. Invoking with no
				// arguments needs a parameterless overload.
				System.Reflection.MethodInfo mi = c.GetType().GetMethod("Relabel"); 

				if(mi != null) mi.Invoke(c, null); 
			}



		}

	}
}
