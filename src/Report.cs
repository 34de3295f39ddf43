/*
 * This is the base of every command page. Subclasses state how many arguments they take, whether
 * the argument is a folder and whether they write HTML, and they may supply a default or derived
 * argument. Render then writes the page to a TextWriter. The static helpers build the page head
 * and tail, dte: links and anchors, so a page can link to other add-in commands.
 */
using System;
using System.IO;
using System.Collections.Specialized;
using System.Web;
using EnvDTE;

namespace WebReports
{
	/// <summary>A command of the add-in that renders its page into the tool window.</summary>
	public abstract class Report
	{
		public virtual int Arguments
		{
			get { return 1 ; }
		}

		public virtual bool FolderParameter
		{
			get { return false ; }
		}

		public virtual bool HasHTMLOutput
		{
			get { return true ; }
		}

		/// <summary>
		/// The base class offers no default argument, so it returns null. ReportFileTypes overrides
		/// this with the solution folder.
		/// </summary>
		public virtual string DefaultArgument(_DTE dte)
		{
			return null ;
		}

		/// <summary>
		/// The base class derives no argument from the ones already given, so it returns null.
		/// ReportDiffFiles overrides this to offer a backup path.
		/// </summary>
		public virtual string AutoArgument(_DTE dte, StringCollection args)
		{
			return null ;
		}

		public abstract void Render(_DTE dte, TextWriter html, string[] args) ;

		protected static void WriteHead(TextWriter html, string title)
		{
			html.WriteLine("<html><body style='FONT-FAMILY: Arial,Verdana; FONT-SIZE: 9pt;'>") ;
			html.WriteLine("<a href='dte:back'>Back</a> <a href='dte:reload'>Reload</a>") ;
			html.WriteLine("<h3>{0}</h3>", HttpUtility.HtmlEncode(title)) ;
		}

		protected static void WriteTail(TextWriter html)
		{
			html.WriteLine("</body></html>") ;
		}

		/// <summary>A dte: link; parameters come as name, value pairs.</summary>
		public static string Link(string command, params object[] parameters)
		{
			// Example: Link("file", "file", "C:\a b.cs", "line", 7) gives
			// dte:file?file=C%3a%5ca+b.cs&line=7. Values are URL-encoded but names are not. A
			// trailing parameter that has no value is dropped.
			string link = "dte:" + command ;
			for (int i = 0 ; i + 1 < parameters.Length ; i += 2)
				link = String.Format("{0}{1}{2}={3}", link, i == 0 ? "?" : "&", parameters[i], HttpUtility.UrlEncode(parameters[i + 1].ToString())) ;
			return link ;
		}

		protected static string Anchor(string link, string text)
		{
			// Only the text is HTML-encoded. The link is inserted as given inside single quotes,
			// so it is expected to come from Link.
			return String.Format("<a href='{0}'>{1}</a>", link, HttpUtility.HtmlEncode(text)) ;
		}

		protected static string SolutionFolder(_DTE dte)
		{
			return Path.GetDirectoryName(dte.Solution.FullName) ;
		}
	}
}
