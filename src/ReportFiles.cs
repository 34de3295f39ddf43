/*
 * Reports over every file under a folder, taken recursively and by default the solution's folder.
 * ReportFileTypes totals files and bytes per extension. ReportOldest lists up to 50 files in order
 * of last write time, oldest first, and ReportNewest reuses that code with the order reversed and
 * another title.
 */
using System;
using System.IO;
using System.Collections;
using System.Web;
using EnvDTE;

namespace WebReports
{
	/// <summary>Every file type used under a folder, with the number of files and bytes.</summary>
	public class ReportFileTypes : Report
	{
		public override bool FolderParameter
		{
			get { return true ; }
		}

		public override string DefaultArgument(_DTE dte)
		{
			return SolutionFolder(dte) ;
		}

		public override void Render(_DTE dte, TextWriter html, string[] args)
		{
			SortedList types = new SortedList() ;
			// The key is the extension with its dot, such as ".cs", or an empty string for files
			// without one. SortedList compares keys with case, so ".CS" and ".cs" give separate
			// rows.
			foreach (FileInfo file in new DirectoryInfo(args[0]).GetFiles("*", SearchOption.AllDirectories))
			{
				long[] counts = (long[]) types[file.Extension] ;
				if (counts == null)
				{
					// counts[0] is the number of files and counts[1] is the total bytes for the
					// extension. long keeps large byte totals from overflowing.
					counts = new long[2] ;
					types[file.Extension] = counts ;
				}
				counts[0]++ ;
				counts[1] += file.Length ;
			}
			WriteHead(html, "File Types in " + args[0]) ;
			html.WriteLine("<table><tr><th>Type</th><th>Files</th><th>Bytes</th></tr>") ;
			foreach (DictionaryEntry type in types)
			{
				long[] counts = (long[]) type.Value ;
				html.WriteLine("<tr><td>{0}</td><td align='right'>{1}</td><td align='right'>{2}</td></tr>", HttpUtility.HtmlEncode(type.Key), counts[0], counts[1]) ;
			}
			html.WriteLine("</table>") ;
			WriteTail(html) ;
		}
	}

	/// <summary>The 50 files under a folder that were written longest ago.</summary>
	public class ReportOldest : ReportFileTypes
	{
		/// <summary>
		/// ReportNewest's constructor sets these two fields before Render can run.
		/// </summary>
		protected string title = "Oldest files" ;
		protected bool newestFirst = false ;

		public override void Render(_DTE dte, TextWriter html, string[] args)
		{
			FileInfo[] files = new DirectoryInfo(args[0]).GetFiles("*", SearchOption.AllDirectories) ;
			DateTime[] times = new DateTime[files.Length] ;
			for (int i = 0 ; i < files.Length ; i++)
				times[i] = files[i].LastWriteTime ;
			// This sorts the files by their write times, oldest first. Array.Sort is not stable,
			// so files with equal times may come in any order.
			Array.Sort(times, files) ;
			// Reversing the sorted array puts the most recent files first.
			if (newestFirst)
				Array.Reverse(files) ;
			WriteHead(html, title + " in " + args[0]) ;
			html.WriteLine("<table><tr><th>Time</th><th>Bytes</th><th>File</th></tr>") ;
			// At most 50 rows are written, or fewer when the folder holds fewer files.
			for (int i = 0 ; i < files.Length && i < 50 ; i++)
				html.WriteLine("<tr><td>{0}</td><td align='right'>{1}</td><td>{2}</td></tr>", files[i].LastWriteTime, files[i].Length, Anchor(Link("file", "file", files[i].FullName), files[i].FullName)) ;
			html.WriteLine("</table>") ;
			WriteTail(html) ;
		}
	}

	/// <summary>The 50 files under a folder that were written most recently.</summary>
	public class ReportNewest : ReportOldest
	{
		public ReportNewest()
		{
			title = "Recently changed files" ;
			newestFirst = true ;
		}
	}
}
