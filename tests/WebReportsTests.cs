using System;
using System.IO;
using devenv;
using Xunit;

namespace WebReports.Tests
{
	/// <summary>Drives the add-in through the stand-in Visual Studio host, as devenv does.</summary>
	public class WebReportsTests : IDisposable
	{
		/// <summary>
		/// A GUID in the name gives each test instance its own folder, so tests never see each
		/// other's files.
		/// </summary>
		private string folder = Path.Combine(Path.GetTempPath(), "webreports" + Guid.NewGuid().ToString("N")) ;
		/// <summary>
		/// This also keeps the menu listing written when the host starts, which
		/// StartupPutsEveryCommandIntoItsMenus reads directly.
		/// </summary>
		private StringWriter output = new StringWriter() ;
		private Host host ;

		public WebReportsTests()
		{
			Directory.CreateDirectory(folder) ;
			// The solution file must exist before the Host opens it; OptionsAreKeptWithTheSolution
			// shows that saved options end up in it.
			File.WriteAllText(Solution(), String.Empty) ;
			host = new Host(Solution(), output) ;
		}

		public void Dispose()
		{
			// Close comes first because it writes options into test.sln; deleting the folder
			// before that would lose the file.
			host.Close() ;
			Directory.Delete(folder, true) ;
		}

		private string Solution()
		{
			return Path.Combine(folder, "test.sln") ;
		}

		private string Write(string name, string text)
		{
			string path = Path.Combine(folder, name) ;
			// Names such as "sub/b.cs" need their subfolder created first.
			Directory.CreateDirectory(Path.GetDirectoryName(path)) ;
			File.WriteAllText(path, text) ;
			return path ;
		}

		private string Run(string line)
		{
			// This records where the new output starts: if earlier output is 300 characters long,
			// Run returns everything from index 300 on.
			int start = output.GetStringBuilder().Length ;
			host.Input(line) ;
			return output.ToString().Substring(start) ;
		}

		private static string Link(string command, params object[] parameters)
		{
			return Report.Link(command, parameters) ;
		}

		[Fact]
		public void StartupPutsEveryCommandIntoItsMenus()
		{
			string menus = output.ToString() ;
			Assert.Contains("Tools > Diff Tools: File Differences, Make Patch, Folder Differences\n", menus) ;
			Assert.Contains("Tools > Web Reports: File Types, Oldest files, Recently changed files, Xslt Transformation\n", menus) ;
			Assert.Contains("Item: File Differences, Make Patch, Xslt Transformation, Backup\n", menus) ;
			Assert.Contains("Folder: Folder Differences, Explore\n", menus) ;
			Assert.Contains("Project Node: Explore\n", menus) ;
		}

		[Fact]
		public void FileByTypeCountsTheSolutionFolder()
		{
			Write("a.cs", "abc") ;
			Write("sub/b.cs", "de") ;
			Write("c.txt", "f") ;
			string page = Run("WebReports.FileByType") ;
			// The .cs row counts both a.cs and sub/b.cs with 3 + 2 = 5 characters, so the count
			// includes subfolders.
			Assert.Contains("<td>.cs</td><td align='right'>2</td><td align='right'>5</td>", page) ;
			Assert.Contains("<td>.txt</td><td align='right'>1</td><td align='right'>1</td>", page) ;
		}

		[Fact]
		public void OldestAndNewestListFiftyFilesByWriteTime()
		{
			// This writes 52 files dated one day apart, f00 oldest. Oldest lists 50 of them, f00
			// to f49. Newest also sees test.sln, written now, so of the 53 files it drops f00, f01
			// and f02.
			for (int i = 0 ; i < 52 ; i++)
				File.SetLastWriteTime(Write(String.Format("f{0:00}.txt", i), String.Empty), new DateTime(2000, 1, 1).AddDays(i)) ;
			string oldest = Run(String.Format("WebReports.Oldest '{0}'", folder)) ;
			Assert.True(oldest.IndexOf("f00.txt") < oldest.IndexOf("f01.txt")) ;
			Assert.Contains("f49.txt", oldest) ;
			Assert.DoesNotContain("f50.txt", oldest) ;
			string newest = Run(String.Format("WebReports.Newest '{0}'", folder)) ;
			Assert.True(newest.IndexOf("test.sln") < newest.IndexOf("f51.txt")) ;
			Assert.True(newest.IndexOf("f51.txt") < newest.IndexOf("f50.txt")) ;
			Assert.DoesNotContain("f01.txt", newest) ;
			// A "file" link makes the host open that file, which shows as an "open <path>" line.
			Assert.Contains("open " + Path.Combine(folder, "f51.txt"), Run(Link("file", "file", Path.Combine(folder, "f51.txt")))) ;
		}

		[Fact]
		public void DiffMarksLinesAndItsLinksOpenAndCopy()
		{
			string newFile = Write("new.txt", "a\nb\nc") ;
			string oldFile = Write("old.txt", "a\nc\nd") ;
			string page = Run(String.Format("WebReports.Diff '{0}' '{1}'", newFile, oldFile)) ;
			Assert.Contains("#ccffcc'><td><a href='" + Link("file", "file", newFile, "line", 2) + "'>2</a></td><td>+</td><td>b</td>", page) ;
			Assert.Contains("#ffcccc'><td></td><td>-</td><td>d</td>", page) ;
			Assert.DoesNotContain("no differences", page) ;
			// A link with a line prints the open, then "path(2): b", the text of that line.
			Assert.Equal("open " + newFile + "\n" + newFile + "(2): b\n", Run(Link("file", "file", newFile, "line", 2))) ;
			// The copy link overwrites the old file with the new one, so the diff it shows next
			// has no differences.
			Assert.Contains("no differences", Run(Link("copy", "src", newFile, "dest", oldFile))) ;
			Assert.Equal("a\nb\nc", File.ReadAllText(oldFile)) ;
		}

		[Fact]
		public void DiffOfAMissingFileShowsTheErrorPage()
		{
			// The exception from the missing file becomes an error page instead of leaving Run.
			string page = Run(String.Format("WebReports.Diff '{0}' '{1}'", Path.Combine(folder, "none.txt"), Solution())) ;
			Assert.Contains("<h3>FileNotFoundException occured</h3>", page) ;
		}

		[Fact]
		public void MakePatchShowsTheUnifiedDiff()
		{
			string page = Run(String.Format("WebReports.MakePatch '{0}' '{1}'", Write("new.txt", "a\nb\nc"), Write("old.txt", "a\nc\nd"))) ;
			// The old file is the --- side and the new one the +++ side, with one hunk over the
			// three lines of each.
			Assert.Contains("<pre>--- " + Path.Combine(folder, "old.txt") + "\n+++ " + Path.Combine(folder, "new.txt") + "\n@@ -1,3 +1,3 @@\n a\n+b\n c\n-d\n</pre>", page) ;
		}

		[Fact]
		public void DiffFolderSortsNamesAndLinksToTheirDiff()
		{
			string newFile = Write("new/changed.txt", "new") ;
			string oldFile = Write("old/changed.txt", "old") ;
			Write("new/same.txt", "same") ;
			Write("old/same.txt", "same") ;
			Write("new/added.txt", "added") ;
			Write("old/removed.txt", "removed") ;
			Write("new/sub/x.txt", "x") ;
			Write("old/sub/x.txt", "x") ;
			string newFolder = Path.Combine(folder, "new") ;
			string oldFolder = Path.Combine(folder, "old") ;
			string page = Run(String.Format("WebReports.DiffFolder '{0}' '{1}'", newFolder, oldFolder)) ;
			Assert.Contains("<td>added.txt</td><td>only in new</td><td><a href='" + Link("copy", "src", Path.Combine(newFolder, "added.txt"), "dest", Path.Combine(oldFolder, "added.txt")), page) ;
			Assert.Contains("<td>changed.txt</td><td>changed</td><td><a href='" + Link("diff", "new", newFile, "old", oldFile), page) ;
			Assert.Contains("<td>removed.txt</td><td>only in old</td>", page) ;
			Assert.Contains("<td>same.txt</td><td>same</td>", page) ;
			// A subfolder present in both gets a difffolder link for the same comparison one level
			// down.
			Assert.Contains("<td>sub</td><td>folder</td><td><a href='" + Link("difffolder", "new", Path.Combine(newFolder, "sub"), "old", Path.Combine(oldFolder, "sub")), page) ;
			Assert.Contains("<td>-</td><td>old</td>", Run(Link("diff", "new", newFile, "old", oldFile))) ;
			// dte:back shows the previous page again, identical to the first rendering.
			Assert.Equal(page, Run("dte:back")) ;
		}

		[Fact]
		public void XsltTransformShowsTextThenHtml()
		{
			string xslt = Write("t.xslt", "<xsl:stylesheet version='1.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform'><xsl:template match='/'><html><xsl:value-of select='r'/></html></xsl:template></xsl:stylesheet>") ;
			string xml = Write("d.xml", "<r>hi</r>") ;
			string page = Run(String.Format("WebReports.XsltTransform '{0}' '{1}'", xslt, xml)) ;
			// By default the result is HTML-encoded inside pre. The html=true link writes it raw.
			Assert.Contains("<pre>&lt;html&gt;hi&lt;/html&gt;</pre>", page) ;
			Assert.Contains(Link("transform", "xslt", xslt, "xml", xml, "html", "true"), page) ;
			Assert.Equal("<html>hi</html>\n", Run(Link("transform", "xslt", xslt, "xml", xml, "html", "true"))) ;
		}

		[Fact]
		public void XsltErrorsGoToTheirLine()
		{
			string xslt = Write("t.xslt", "<xsl:stylesheet version='1.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform'>\n<xsl:template match='/'>\n<xsl:bogus/></xsl:template></xsl:stylesheet>") ;
			string xml = Write("d.xml", "<r>\n<a>hi</b>\n</r>") ;
			Assert.Contains("<a href='" + Link("file", "file", xslt, "line", 3, "pos", 2) + "'>Goto Error</a>", Run(String.Format("WebReports.XsltTransform '{0}' '{1}'", xslt, xml))) ;
			// With a valid stylesheet, dte:reload repeats the last command. The xml's mismatched
			// </b> now fails after fileName has switched to the xml file, so the link points
			// there.
			Write("t.xslt", "<xsl:stylesheet version='1.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform'/>") ;
			string page = Run("dte:reload") ;
			Assert.Contains("<h3>XmlException occured</h3>", page) ;
			Assert.Contains("<a href='" + Link("file", "file", xml, "line", 2, "pos", 8) + "'>Goto Error</a>", page) ;
			// A link with both line and pos prints "path(2,8):" before the line text.
			Assert.Equal("open " + xml + "\n" + xml + "(2,8): <a>hi</b>\n", Run(Link("file", "file", xml, "line", 2, "pos", 8))) ;
		}

		[Fact]
		public void OptionsAreKeptWithTheSolution()
		{
			// The option name shows lowercased in the options table.
			Assert.Contains("<td>backupfolder</td><td>/tmp/bak</td>", Run("WebReports.Option BackupFolder '/tmp/bak'")) ;
			// Closing saves the options as "key=value" lines in test.sln, and a new Host reads
			// them back.
			host.Close() ;
			Assert.Equal("backupfolder=/tmp/bak\n", File.ReadAllText(Solution())) ;
			host = new Host(Solution(), output) ;
			Assert.Contains("<td>backupfolder</td><td>/tmp/bak</td>", Run("WebReports.Option")) ;
		}

		[Fact]
		public void BackupCopiesToTheBackupFolderOnceOneIsSet()
		{
			string file = Write("sub/a.txt", "a") ;
			// The copy keeps the file's path relative to the solution folder, here sub/a.txt under
			// bak.
			string backup = Path.Combine(folder, "bak", "sub", "a.txt") ;
			Run(String.Format("WebReports.Backup '{0}'", file)) ;
			// While no BackupFolder is set, Backup creates nothing.
			Assert.False(Directory.Exists(Path.Combine(folder, "bak"))) ;
			Run(String.Format("WebReports.Option BackupFolder '{0}'", Path.Combine(folder, "bak"))) ;
			Run(String.Format("WebReports.Backup '{0}'", file)) ;
			Assert.Equal("a", File.ReadAllText(backup)) ;
			File.WriteAllText(file, "b") ;
			// Given one file, Diff compares it with its backup, linked as Old.
			Assert.Contains("Old: <a href='" + Link("file", "file", backup), Run(String.Format("WebReports.Diff '{0}'", file))) ;
			// The backup link copies the current content again, replacing the earlier copy.
			Run(Link("backup", "file", file)) ;
			Assert.Equal("b", File.ReadAllText(backup)) ;
		}
	}
}
