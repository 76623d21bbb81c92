// The example of the schema browser controls.
// With no arguments it lists the schema views that AssemblyFinder finds in its own folder.
// With "<type name> <schema file> [DBName]" it opens a window holding that view with the file loaded.
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using GarreLix.Assemblies;
using GarreLix.Resources.Schema;

namespace GarreLix.Example
{
	static class Program
	{
		[STAThread]
		static void Main(string[] args)
		{
			if (args.Length < 2)
			{
				AssemblyFinder finder = new AssemblyFinder();
				Dictionary<string, List<TypeInfomation>> found = finder.FindAttrClasses(AppDomain.CurrentDomain.BaseDirectory, "GarreLix.Resources.DocumentSchemaAttribute");
				foreach (KeyValuePair<string, List<TypeInfomation>> pair in found)
					foreach (TypeInfomation info in pair.Value)
						Console.WriteLine("{0}: {1} - {2} - {3}", pair.Key, info.TypeName, info.ShortDescr, info.LongDescr);
				return;
			}

			ResSchemaXmlStatic view = (ResSchemaXmlStatic)Activator.CreateInstance(typeof(ResSchemaXmlStatic).Assembly.GetType(args[0], true));
			string file = Path.GetFullPath(args[1]);
			if (args.Length > 2) view.DBName = args[2];
			view.currDir = Path.GetDirectoryName(file);
			view.LoadSchema(file);
			view.Dock = DockStyle.Fill;

			Form form = new Form();
			form.Text = view.ShortName;
			form.ClientSize = view.Size;
			form.Controls.Add(view);
			Application.Run(form);
		}
	}
}
