// Stand-in for Visual Studio (devenv): loads the WebReports add-in, opens a solution and feeds it the lines it reads.
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using Extensibility;
using EnvDTE;
using Microsoft.Office.Core;
using mshtml;

namespace devenv
{
	public class Host
	{
		private _DTE dte ;
		private IDTExtensibility2 addIn ;
		private TextWriter output ;
		private string page = String.Empty ;

		public static void Main(string[] args)
		{
			// Unlike the interactive devenv, this reads commands from standard input, one per
			// line, and closes the solution and then the add-in when input ends.
			Host host = new Host(args[0], Console.Out) ;
			string line ;
			while ((line = Console.ReadLine()) != null)
				host.Input(line) ;
			host.Close() ;
		}

		public Host(string solutionFile, TextWriter output)
		{
			this.output = output ;
			dte = new _DTE(output) ;
			string folder = AppDomain.CurrentDomain.BaseDirectory ;
			foreach (Type type in Assembly.LoadFrom(Path.Combine(folder, "WebReports.dll")).GetTypes())
			{
				ProgIdAttribute progId = (ProgIdAttribute) Attribute.GetCustomAttribute(type, typeof(ProgIdAttribute)) ;
				if (progId != null && progId.Value == "WebReports")
					addIn = (IDTExtensibility2) Activator.CreateInstance(type) ;
			}
			AddIn addInObject = new AddIn() ;
			addInObject.ProgID = "WebReports" ;
			addInObject.Object = addIn ;
			Array custom = new object[0] ;
			addIn.OnConnection(dte, ext_ConnectMode.ext_cm_Startup, addInObject, ref custom) ;
			addIn.OnAddInsUpdate(ref custom) ;
			addIn.OnStartupComplete(ref custom) ;
			foreach (CommandBar bar in (_CommandBars) dte.CommandBars)
				PrintMenu(bar.Name, bar) ;
			dte.Solution.Open(solutionFile) ;
		}

		private void PrintMenu(string path, CommandBar bar)
		{
			string captions = String.Empty ;
			foreach (CommandBarControl control in bar.Controls)
			{
				if (control is CommandBarPopup)
					PrintMenu(path + " > " + control.Caption, ((CommandBarPopup) control).CommandBar) ;
				else
					captions = captions + ", " + control.Caption ;
			}
			if (captions.Length > 0)
				output.WriteLine("{0}: {1}", path, captions.Substring(2)) ;
		}

		public void Input(string line)
		{
			try
			{
				if (line == "select" || line.StartsWith("select "))
					Select(line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)) ;
				else if (line.StartsWith("dte:"))
				{
					object missing = null ;
					dte.Windows.Browser.Navigate(line, ref missing, ref missing, ref missing, ref missing) ;
				}
				else
					((CommandWindow) dte.Windows.Item(Constants.vsWindowKindCommandWindow).Object).SendInput(line, true) ;
			}
			catch (Exception e)
			{
				output.WriteLine("error: " + e.Message) ;
			}
			// After each line, the page is printed only if it differs from the last one printed.
			string text = ((IHTMLDocument3) dte.Windows.Browser.Document).documentElement.outerHTML ;
			if (text != page)
				output.WriteLine(text) ;
			page = text ;
		}

		private void Select(string[] words)
		{
			dte.SelectedItems.Clear() ;
			SelectedItem item ;
			if (words.Length == 1)
			{
				item = new SelectedItem() ;
				item.Project = dte.Solution.Project ;
				dte.SelectedItems.Add(item) ;
			}
			for (int i = 1 ; i < words.Length ; i++)
			{
				item = new SelectedItem() ;
				item.ProjectItem = new ProjectItem(dte.Solution.Project, words[i]) ;
				dte.SelectedItems.Add(item) ;
			}
		}

		public void Close()
		{
			Array custom = new object[0] ;
			dte.Solution.Close(false) ;
			addIn.OnBeginShutdown(ref custom) ;
			addIn.OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref custom) ;
		}
	}
}
