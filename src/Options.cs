/*
 * Keeps the add-in's options as strings in one static dictionary. LoadOptions fills it from the
 * solution's globals, SaveOptions writes it back and marks each entry to persist, and the Options
 * report lists the entries and can set one. BackupFile reads the BackupFolder option to map a file
 * to a path under that folder and copies the file there.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Specialized;
using System.Web;
using EnvDTE;

namespace WebReports
{
	/// <summary>The add-in's options, kept with the solution's globals.</summary>
	public class Options : Report
	{
		/// <summary>
		/// This is shared by every instance. StringDictionary stores keys in lower case, so lookups
		/// ignore case, and SaveOptions writes names back in lower case. A missing name gives null.
		/// </summary>
		private static StringDictionary options = new StringDictionary() ;

		public override int Arguments
		{
			get { return 0 ; }
		}

		public static string GetOption(string name)
		{
			return options[name] ;
		}

		public static void LoadOptions(_DTE dte)
		{
			// The dictionary is cleared first, so options from the previously loaded solution do
			// not carry over into this one.
			options.Clear() ;
			Globals globals = dte.Solution.Globals ;
			foreach (string name in (Array) globals.VariableNames)
				options[name] = (string) globals.get_VariableValue(name) ;
		}

		public static void SaveOptions(_DTE dte)
		{
			Globals globals = dte.Solution.Globals ;
			foreach (DictionaryEntry option in options)
			{
				globals.set_VariableValue((string) option.Key, option.Value) ;
				globals.set_VariablePersists((string) option.Key, true) ;
			}
		}

		public override void Render(_DTE dte, TextWriter html, string[] args)
		{
			// With two or more arguments, the first is the option name and the second is its
			// value. For example, args { "BackupFolder", "D:\bak" } stores that value. The change
			// stays in memory until SaveOptions runs.
			if (args.Length > 1)
				options[args[0]] = args[1] ;
			WriteHead(html, "Options") ;
			html.WriteLine("<table>") ;
			foreach (DictionaryEntry option in options)
				html.WriteLine("<tr><td>{0}</td><td>{1}</td></tr>", HttpUtility.HtmlEncode(option.Key), HttpUtility.HtmlEncode(option.Value)) ;
			html.WriteLine("</table>") ;
			WriteTail(html) ;
		}
	}

	/// <summary>Copies a file to its place under the backup folder.</summary>
	public class BackupFile : Report
	{
		public override bool HasHTMLOutput
		{
			get { return false ; }
		}

		public static string BackupPath(_DTE dte, string fileName)
		{
			string folder = Options.GetOption("BackupFolder") ;
			if (folder == null || folder.Length == 0)
				throw new ArgumentException("No backup folder is set. Set one with the command: WebReports.Option BackupFolder '<folder>'") ;
			// Example: with the solution at C:\src\app.sln and BackupFolder set to D:\bak,
			// C:\src\lib\a.cs maps to D:\bak\lib\a.cs. A file outside C:\src\ maps to D:\bak\a.cs.
			string solutionFolder = SolutionFolder(dte) + Path.DirectorySeparatorChar ;
			if (fileName.StartsWith(solutionFolder))
				return Path.Combine(folder, fileName.Substring(solutionFolder.Length)) ;
			return Path.Combine(folder, Path.GetFileName(fileName)) ;
		}

		public override void Render(_DTE dte, TextWriter html, string[] args)
		{
			string backup = BackupPath(dte, args[0]) ;
			// CreateDirectory also makes any missing parent folders. The true argument lets the
			// copy replace an earlier backup.
			Directory.CreateDirectory(Path.GetDirectoryName(backup)) ;
			File.Copy(args[0], backup, true) ;
		}
	}
}
