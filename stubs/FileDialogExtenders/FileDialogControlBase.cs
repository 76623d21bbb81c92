// Stand-in for the outside FileDialogExtenders library, which hooks Windows' own file dialog and
// docks a control beside it. This one shows the control in a plain modal form with a folder box,
// a file name box, OK and Cancel, and raises the events that the control handles. It holds only
// the members that SchemaFileDlg and ResSchemaXmlStatic call.
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace FileDialogExtenders
{
	public class FileDialogControlBase : UserControl
	{
		public delegate void PathChangedEventHandler(IWin32Window sender, string filePath);

		public event PathChangedEventHandler EventFolderNameChanged;
		public event PathChangedEventHandler EventFileNameChanged;
		public event CancelEventHandler EventClosingDialog;

		private OpenFileDialog _dialog = new OpenFileDialog();
		private string _closingName = "";

		/// <summary>
		/// The dialog whose InitialDirectory opens the folder box and whose FileName is taken on OK
		/// when the file name box is empty.
		/// </summary>
		public FileDialog MSDialog
		{
			get { return _dialog; }
		}

		/// <summary>
		/// The file the dialog is closing with.
		/// </summary>
		public string FileDlgFileName
		{
			get { return _closingName; }
		}

		public DialogResult ShowDialog(IWin32Window owner)
		{
			Form form = new Form();
			TextBox folderBox = new TextBox();
			TextBox fileBox = new TextBox();
			Button ok = new Button();
			Button cancel = new Button();
			Panel bottom = new Panel();

			folderBox.Dock = DockStyle.Top;
			folderBox.Name = "FolderBox";
			folderBox.Text = _dialog.InitialDirectory;
			fileBox.Dock = DockStyle.Top;
			fileBox.Name = "FileNameBox";
			ok.Text = "OK";
			ok.Location = new Point(300, 44);
			cancel.Text = "Cancel";
			cancel.DialogResult = DialogResult.Cancel;
			cancel.Location = new Point(380, 44);
			bottom.Dock = DockStyle.Bottom;
			bottom.Height = 72;
			bottom.Controls.Add(ok);
			bottom.Controls.Add(cancel);
			bottom.Controls.Add(fileBox);
			bottom.Controls.Add(folderBox);
			this.Dock = DockStyle.Fill;
			form.Controls.Add(this);
			form.Controls.Add(bottom);
			form.ClientSize = new Size(460, 480);
			form.AcceptButton = ok;
			form.CancelButton = cancel;

			folderBox.TextChanged += delegate
			{
				if (EventFolderNameChanged != null) EventFolderNameChanged(form, folderBox.Text);
			};
			fileBox.TextChanged += delegate
			{
				if (EventFileNameChanged != null) EventFileNameChanged(form, Path.Combine(folderBox.Text, fileBox.Text));
			};
			ok.Click += delegate
			{
				_closingName = fileBox.Text != "" ? Path.Combine(folderBox.Text, fileBox.Text) : _dialog.FileName;
				CancelEventArgs e = new CancelEventArgs();
				if (EventClosingDialog != null) EventClosingDialog(form, e);
				if (e.Cancel) return;
				_dialog.FileName = _closingName;
				form.DialogResult = DialogResult.OK;
			};

			DialogResult result = form.ShowDialog(owner);
			form.Controls.Remove(this);
			form.Dispose();
			return result;
		}
	}
}
