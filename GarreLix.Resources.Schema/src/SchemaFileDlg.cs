/*
 * A control used with a file dialog through FileDialogControlBase, listing only the files in the
 * current folder whose root element names DBName in its res-store or domain attribute. ListFiles
 * rescans on Load and on a folder change, filling schemaFiles with bare names and types with each
 * match's storage-type keyed by full path. Choosing a list entry or changing the file name sets
 * SelectedFile and StorageType, and closing is refused unless the chosen name is in the list.
 * DBName and SchemaExt must be set before Load, as the scan reads both.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using System.ComponentModel;
using FileDialogExtenders;
using System.Reflection;

namespace GarreLix.Resources.Schema
{
    public class SchemaFileDlg : FileDialogControlBase
    {
        public string DBName;
        public string SchemaExt;
        public string StorageType;

        /// <summary>
        /// schemaFiles holds bare file names; types maps full paths to their storage-type value,
        /// which is null when the attribute is absent.
        /// </summary>
        List<string> schemaFiles;
        Dictionary<string, string> types;

        public SchemaFileDlg()
        {
            InitializeComponent();
        }

        private void OnLoad(object sender, EventArgs e)
        {
            ListFiles();
        }

        private void OnClosing(object sender, CancelEventArgs e)
        {
            // Only the file name is checked, so the accepted list is compared by bare name.
            string name = Path.GetFileName(this.FileDlgFileName);
            // schemaFiles is filled by ListFiles at Load; it must be set before the dialog can close.
            if (!schemaFiles.Contains(name))
            {
                e.Cancel = true;
                System.Windows.Forms.MessageBox.Show(this.StringRes.GetString("2758d99b-3a57-0e68-0c72-ec3ec1cece70"));
            }
        }

        /// <summary>
        /// An unlisted file gets an empty StorageType.
        /// </summary>
        private void OnFileNameChange(IWin32Window sender, string filePath)
        {
            _selectedFile = filePath;
            if (types.ContainsKey(_selectedFile))
            {
                this.StorageType = types[_selectedFile];
            }
            else
            {
                this.StorageType = "";
            }
        }

        public string SelectedFile { get { return _selectedFile; } }

        /// <summary>
        /// An empty currDir fails Directory.Exists, so the list stays empty until a folder is set.
        /// </summary>
        public string currDir = "";
        string _selectedFile = "";
        System.Resources.ResourceManager StringRes = System.Resources.ResourceManager.CreateFileBasedResourceManager("GarreLix.Resources.Schema", AppDomain.CurrentDomain.BaseDirectory + "\\Resources", null);
        
        private void OnSelectFile(object sender, EventArgs e)
        {
            if(FileList.SelectedItems.Count==0) return;
            // The full path is rebuilt so it matches the keys in types.
            this.MSDialog.FileName = Path.Combine(this.currDir, FileList.SelectedItems[0].Text);
            this._selectedFile = this.MSDialog.FileName;
            // currDir must still be the folder the list was scanned from, or this indexer throws
            // KeyNotFoundException.
            this.StorageType = this.types[_selectedFile];
        }

        private void OnFolderChange(IWin32Window sender, string filePath)
        {
            if (this.currDir != filePath)
            {
                this.currDir = filePath;
                ListFiles();
            }
        }

        /// <summary>
        /// The shown list and the names OnClosing accepts come from the same scan.
        /// </summary>
        void ListFiles()
        {
            schemaFiles = GetSchemaFiles();
            this.FileList.Items.Clear();
            ListViewItem item;
            foreach (string s in schemaFiles)
            {
                item = new ListViewItem(s);
                this.FileList.Items.Add(item);
            }
        }

        /// <summary>
        /// A missing folder returns an empty list and leaves types as it was; otherwise types is
        /// replaced on each scan.
        /// </summary>
        public List<string> GetSchemaFiles()
        {
            if (Directory.Exists(currDir))
            {
                List<string> sl = new List<string>();
                this.types = new Dictionary<string,string>();
                string[] flist = Directory.GetFiles(currDir, "*" + this.SchemaExt);
                foreach (string f in flist)
                {
                    FileStream fs = new FileStream(f, FileMode.Open, FileAccess.Read);
                    try
                    {
                        XmlTextReader xr = new XmlTextReader(fs);
                        // A null resolver stops the reader from fetching external DTDs or
                        // entities.
                        xr.XmlResolver = null;
                        while (xr.NodeType != XmlNodeType.Element && !xr.EOF) xr.MoveToContent();
                        if (!xr.EOF)
                        {
                            string st = xr.GetAttribute("storage-type");
                            string resstore = xr.GetAttribute("res-store");
                            // res-store wins; domain is checked only when res-store is absent or
                            // differs. Example: with DBName "main", res-store "other" and domain
                            // "main", the file is still listed.
                            if (resstore != null && this.DBName == resstore)
                            {
                                string name = Path.GetFileName(f);
                                sl.Add(name);
                                this.types.Add(f, st);
                            }
                            else
                            {
                                string domain = xr.GetAttribute("domain");
                                if (domain != null && this.DBName == domain)
                                {
                                    string name = Path.GetFileName(f);
                                    sl.Add(name);
                                    this.types.Add(f, st);
                                }
                            }
                        }
                    }
                    catch (XmlException)
                    {
                        // An empty or not well-formed file is left out of the list.
                    }
                    finally
                    {
                        if (fs != null)
                            fs.Dispose();
                    }
                }
                return sl;
            }
            return new List<string>();
        }

        #region component

        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.FileList = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.BackColor = System.Drawing.SystemColors.InactiveCaption;
            this.label1.Dock = System.Windows.Forms.DockStyle.Top;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.label1.ForeColor = System.Drawing.SystemColors.ActiveCaptionText;
            this.label1.Location = new System.Drawing.Point(3, 3);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(226, 23);
            this.label1.TabIndex = 1;
            this.label1.Text = "Available Candidates";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // FileList
            // 
            this.FileList.Activation = System.Windows.Forms.ItemActivation.OneClick;
            this.FileList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1});
            this.FileList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.FileList.GridLines = true;
            this.FileList.HotTracking = true;
            this.FileList.HoverSelection = true;
            this.FileList.Location = new System.Drawing.Point(3, 26);
            this.FileList.MultiSelect = false;
            this.FileList.Name = "FileList";
            this.FileList.Size = new System.Drawing.Size(226, 374);
            this.FileList.TabIndex = 2;
            this.FileList.UseCompatibleStateImageBehavior = false;
            this.FileList.View = System.Windows.Forms.View.Details;
            this.FileList.SelectedIndexChanged += new System.EventHandler(this.OnSelectFile);
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "File Name";
            this.columnHeader1.Width = 220;
            // 
            // SchemaFileDlg
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.FileList);
            this.Controls.Add(this.label1);
            this.Name = "SchemaFileDlg";
            this.Padding = new System.Windows.Forms.Padding(3);
            this.Size = new System.Drawing.Size(232, 403);
            this.EventClosingDialog += new System.ComponentModel.CancelEventHandler(this.OnClosing);
            this.Load += new System.EventHandler(this.OnLoad);
            this.EventFolderNameChanged += new FileDialogExtenders.FileDialogControlBase.PathChangedEventHandler(this.OnFolderChange);
            this.EventFileNameChanged += new FileDialogExtenders.FileDialogControlBase.PathChangedEventHandler(this.OnFileNameChange);
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// Sets this control's captions from the resource strings. It then calls, through
        /// reflection, a public Relabel found on each direct child control; children without one
        /// are skipped.
        /// </summary>
        public new void Relabel()
        {
            this.label1.Text = this.StringRes.GetString("071ac2b6-289e-56c1-de24-dc60fd9036a2");
            this.columnHeader1.Text = this.StringRes.GetString("f98c3476-b9dd-cc2a-6544-0418b185db2d");
            MethodInfo m;
            foreach (Control c in this.Controls)
            {
                m = c.GetType().GetMethod("Relabel");
                if (m != null) m.Invoke(c, null);
            }
        }

        private Label label1;
        private ListView FileList;
        private ColumnHeader columnHeader1;

        #endregion

    }
}
