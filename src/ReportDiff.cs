/*
 * Compares a new path, args[0], with an old one, args[1]. ReportDiffFiles shows an inline line
 * diff with links to open, copy and back up the files. MakePatchFile shows the same pair as a
 * unified patch. ReportDiffFolder lists each name found in either folder with its state. For all
 * three, AutoArgument supplies the backup copy as the old path when only the new one is given.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Specialized;
using System.Web;
using DiffPlex.DiffBuilder;
using DiffPlex.DiffBuilder.Model;
using DiffPlex.Renderer;
using EnvDTE;

namespace WebReports
{
	/// <summary>The line differences of a new and an old file.</summary>
	public class ReportDiffFiles : Report
	{
		public override int Arguments
		{
			get { return 2 ; }
		}

		public override string AutoArgument(_DTE dte, StringCollection args)
		{
			// This only applies when exactly the new path has been given. In that case it returns
			// its backup path if that exists, and otherwise null.
			if (args.Count != 1)
				return null ;
			string backup = BackupFile.BackupPath(dte, args[0]) ;
			// FolderParameter is virtual, so ReportDiffFolder checks for a backup folder here
			// while the file reports check for a backup file.
			if (FolderParameter ? Directory.Exists(backup) : File.Exists(backup))
				return backup ;
			return null ;
		}

		public override void Render(_DTE dte, TextWriter html, string[] args)
		{
			// DiffPlex takes the old text first, so the lines read as changes from args[1] to
			// args[0]. The two false arguments make whitespace and case count as differences.
			DiffPaneModel diff = InlineDiffBuilder.Diff(File.ReadAllText(args[1]), File.ReadAllText(args[0]), false, false, null) ;
			WriteHead(html, "File Differences") ;
			html.WriteLine("New: {0}<br>Old: {1}<br>", Anchor(Link("file", "file", args[0]), args[0]), Anchor(Link("file", "file", args[1]), args[1])) ;
			html.WriteLine("{0} {1} {2}", Anchor(Link("copy", "src", args[0], "dest", args[1]), "Copy new over old"), Anchor(Link("copy", "src", args[1], "dest", args[0]), "Copy old over new"), Anchor(Link("backup", "file", args[0]), "Backup new")) ;
			if (diff.HasDifferences == false)
				html.WriteLine("<p>no differences</p>") ;
			html.WriteLine("<table style='FONT-FAMILY: Courier New; white-space: pre;'>") ;
			foreach (DiffPiece line in diff.Lines)
			{
				string number = String.Empty ;
				string mark = String.Empty ;
				string colour = "white" ;
				// DiffPlex gives a position in the new file for unchanged and inserted lines only.
				// Deleted lines therefore have no number link.
				if (line.Position.HasValue)
					number = Anchor(Link("file", "file", args[0], "line", line.Position.Value), line.Position.Value.ToString()) ;
				if (line.Type == ChangeType.Inserted)
				{
					mark = "+" ;
					colour = "#ccffcc" ;
				}
				else if (line.Type == ChangeType.Deleted)
				{
					mark = "-" ;
					colour = "#ffcccc" ;
				}
				html.WriteLine("<tr style='background-color: {0}'><td>{1}</td><td>{2}</td><td>{3}</td></tr>", colour, number, mark, HttpUtility.HtmlEncode(line.Text)) ;
			}
			html.WriteLine("</table>") ;
			WriteTail(html) ;
		}
	}

	/// <summary>The differences of a new and an old file as a unified patch.</summary>
	public class MakePatchFile : ReportDiffFiles
	{
		public override void Render(_DTE dte, TextWriter html, string[] args)
		{
			// The old text and name come first, so the patch turns args[1] into args[0].
			// Whitespace and case count, and three lines of context surround each change.
			string patch = UnidiffRenderer.GenerateUnidiff(File.ReadAllText(args[1]), File.ReadAllText(args[0]), args[1], args[0], false, false, 3) ;
			WriteHead(html, "Patch") ;
			html.WriteLine("<pre>{0}</pre>", HttpUtility.HtmlEncode(patch)) ;
			WriteTail(html) ;
		}
	}

	/// <summary>The differences of a new and an old folder, name by name.</summary>
	public class ReportDiffFolder : ReportDiffFiles
	{
		public override bool FolderParameter
		{
			get { return true ; }
		}

		public override void Render(_DTE dte, TextWriter html, string[] args)
		{
			// Each file name maps to a code: 1 means only in the new folder, 2 means only in the
			// old one, and 3 means in both. For example, a.cs in both folders is first set to 1
			// and then becomes 3. SortedList keeps the rows in name order.
			SortedList names = new SortedList() ;
			foreach (string entry in Directory.GetFileSystemEntries(args[0]))
				names[Path.GetFileName(entry)] = 1 ;
			foreach (string entry in Directory.GetFileSystemEntries(args[1]))
				names[Path.GetFileName(entry)] = names.Contains(Path.GetFileName(entry)) ? 3 : 2 ;
			WriteHead(html, "Folder Differences") ;
			html.WriteLine("New: {0}<br>Old: {1}<br>", Anchor(Link("folder", "folder", args[0]), args[0]), Anchor(Link("folder", "folder", args[1]), args[1])) ;
			html.WriteLine("<table>") ;
			foreach (DictionaryEntry name in names)
			{
				string newPath = Path.Combine(args[0], (string) name.Key) ;
				string oldPath = Path.Combine(args[1], (string) name.Key) ;
				string state = "same" ;
				string links = String.Empty ;
				if ((int) name.Value == 1)
				{
					state = "only in new" ;
					links = Anchor(Link("copy", "src", newPath, "dest", oldPath), "Copy to old") ;
				}
				else if ((int) name.Value == 2)
				{
					state = "only in old" ;
					links = Anchor(Link("copy", "src", oldPath, "dest", newPath), "Copy to new") ;
				}
				else if (Directory.Exists(newPath))
				{
					state = "folder" ;
					links = Anchor(Link("difffolder", "new", newPath, "old", oldPath), "Differences") ;
				}
				else if (File.ReadAllText(newPath) != File.ReadAllText(oldPath))
				{
					state = "changed" ;
					links = Anchor(Link("diff", "new", newPath, "old", oldPath), "Differences") + " " + Anchor(Link("copy", "src", newPath, "dest", oldPath), "Copy new over old") ;
				}
				// Only the name is encoded. The state and links are built in this method from
				// encoded pieces.
				html.WriteLine("<tr><td>{0}</td><td>{1}</td><td>{2}</td></tr>", HttpUtility.HtmlEncode(name.Key), state, links) ;
			}
			html.WriteLine("</table>") ;
			WriteTail(html) ;
		}
	}
}
