/*
 * Turns the host's menu commands into HTML reports shown in an embedded browser tool window.
 * OnConnection adds the commands to the Tools menu and to context menus, and QueryStatus enables
 * them. Exec fills in a Report's arguments and routes the command through the Command Window, then
 * renders the report's HTML into the browser. BrowserBeforeNavigate2 intercepts "dte:" links in
 * that HTML to open files or folders, go back, reload, or run further commands. A command history
 * (CommandStack and LastCommand) and a saved scroll offset are shared between Exec and the
 * navigation handler, so back and reload re-run earlier commands and restore the scroll position.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Collections.Specialized;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions ;
using System.ComponentModel ;
using System.Security.Cryptography ;
using System.Web;
using Microsoft.Win32;
using System.Windows.Forms;
using Extensibility;
using System.Runtime.InteropServices;
using EnvDTE;
using Microsoft.Office.Core;
using mshtml;
using SHDocVw;




namespace WebReports
{
	/// <summary>The object for implementing an Add-in.</summary>
	/// <seealso class='IDTExtensibility2' />
	[GuidAttribute("CAFF8E86-0517-442B-9E00-E4C37419244B"), ProgId("WebReports")]
	public partial class DTEConnect : IDTExtensibility2, IDTCommandTarget
	{	


		/// <summary>Implements the constructor for the Add-in object. Place your initialization code within this method.</summary>
		public DTEConnect()
		{
			// GetTempFileName creates an empty file on disk; OnDisconnection deletes it again if
			// it still exists.
			tempFileName = System.IO.Path.GetTempFileName() ; 
			rootPath = System.Reflection.Assembly.GetExecutingAssembly().Location ;
			// Keeps only the folder of the add-in assembly, e.g. "C:\tools\WebReports.dll" becomes
			// "C:\tools"; Exec substitutes this for "[ROOT]" in report HTML.
			rootPath = rootPath.Substring(0, rootPath.LastIndexOf(Path.DirectorySeparatorChar)) ;			
		}
		/// <summary>
		/// Also the prefix of every full command name, as in "WebReports.Diff", which QueryStatus
		/// and Exec compare against.
		/// </summary>
		public const string COMMANDBARNAME = "WebReports" ;
		private Window          windowToolWindow ;
		private AddIn           addInInstance;
		/// <summary>
		/// Exec does nothing while this is null, so the browser must be set before any command can
		/// render.
		/// </summary>
		private SHDocVw.WebBrowser	Browser = null ;
		
		/// <summary>
		/// Static, so it is the one host reference shared by every instance of the class.
		/// </summary>
		public	 static		_DTE	 applicationObject;
		private const string DIFFMENU			= "Diff Tools";
		private const string WEBTOOLSMENU		= "Web Reports";
		private const string EXPLORE_NAME		= "Explore";
		private const string EXPLORE_CAPTION	= "Explore";
		private const string FILEDIFF_NAME		= "Diff";
		private const string FILEDIFF_CAPTION	= "File Differences";
		private const string FOLDERDIFF_NAME	= "DiffFolder";
		private const string FOLDERDIFF_CAPTION	= "Folder Differences";
		private const string MAKEPATCH_NAME		= "MakePatch";
		private const string MAKEPATCH_CAPTION	= "Make Patch";
		private const string XSLT_NAME			= "XsltTransform";
		private const string XSLT_CAPTION		= "Xslt Transformation";
		private const string BACKUP_NAME		= "Backup";
		private const string BACKUP_CAPTION		= "Backup";
		private const string OPTION_NAME		= "Option";
		private const string OPTION_CAPTION		= "Option";
		private const string OLDEST_NAME		= "Oldest" ;
		private const string OLDEST_CAPTION		= "Oldest files" ;
		private const string NEWEST_NAME		= "Newest" ;
		private const string NEWEST_CAPTION		= "Recently changed files" ;
		private const string FILEBYTYPE_NAME	= "FileByType" ;
		private const string FILEBYTYPE_CAPTION	= "File Types" ;
		
		/// <summary>
		/// Passed by reference as the varOut argument when BrowserBeforeNavigate2 calls Exec
		/// directly.
		/// </summary>
		private object			nullObj = null; 
		private object			oMissing = System.Reflection.Missing.Value;
		/// <summary>
		/// The most recent command line, lowercased, such as "webreports.diff 'a.cs' 'b.cs'"; Exec
		/// compares against it to tell a repeated command from a new one.
		/// </summary>
		private string			LastCommand = String.Empty;
		/// <summary>
		/// History of executed command lines; "dte:back" pops it and "dte:reload" re-runs its top
		/// entry.
		/// </summary>
		private StringCollection CommandStack = new StringCollection() ;
		/// <summary>
		/// While false, no separate command bar is created and the null bar is passed along with
		/// the menu bars.
		/// </summary>
		private bool			registerCommandBar = false;
		/// <summary>
		/// Keeps OnConnection from adding the menus a second time while the add-in stays loaded.
		/// </summary>
		private bool			isConnected = false ;
		private string			tempFileName ;
		private string	    	rootPath ;
		/// <summary>
		/// Scroll offset saved before a back, reload or copy re-runs a command; Exec restores it
		/// after writing the new page, then resets it to 0.
		/// </summary>
		private int				BrowserScrollTop = 0 ;


		/// <summary>Implements the OnConnection method of the IDTExtensibility2 interface. Receives notification that the Add-in is being loaded.</summary>
		/// <param term='application'>Root object of the host application.</param>
		/// <param term='connectMode'>Describes how the Add-in is being loaded.</param>
		/// <param term='addInInst'>Object representing this Add-in.</param>
		/// <seealso class='IDTExtensibility2' />
		public void OnConnection(object application, Extensibility.ext_ConnectMode connectMode, object addInInst, ref Array custom)
		{
			// The host and add-in objects are stored before the UI-setup check, so they are set
			// even when no menus are built.
			applicationObject = (_DTE)application;
			addInInstance = (AddIn)addInInst;
			object missing = System.Reflection.Missing.Value;
			
			Debug.Write(connectMode.ToString() + "\n", "OnConnection");
			
			// Ignore UI setup
			if (connectMode == ext_ConnectMode.ext_cm_UISetup)
				return;

			// Commands are registered only on startup or after-startup loads, and only once per
			// connection.
			if (isConnected == false)
				if ((connectMode == ext_ConnectMode.ext_cm_AfterStartup) || (connectMode == ext_ConnectMode.ext_cm_Startup))
				{

					// Any failure during registration is only written to debug output, and
					// isConnected is still set to true, so registration is not retried.
					try
					{
					    CommandBar toolsMenuBar  = ((_CommandBars)applicationObject.CommandBars)["Tools"];
						CommandBarPopup popup ;
						Command diffCommand ;

						CommandBar diffMenuBar = null ;
						CommandBar webtoolsMenuBar = null ;
						CommandBar filediffMenuBar = null ;
						
						if (registerCommandBar == true)
							diffMenuBar = CommandHelper.AddCommandBar(applicationObject, COMMANDBARNAME) ;
						
						// Adds a popup at position 1 of the Tools menu; the final true marks the
						// control as temporary.
						popup = (CommandBarPopup)toolsMenuBar.Controls.Add(MsoControlType.msoControlPopup, missing, missing, 1, true);
						popup.Caption = DIFFMENU ; 
						filediffMenuBar = popup.CommandBar ; 
						  
						// A second popup at position 2 holds the web report commands; its
						// CommandBar receives their buttons.
						popup = (CommandBarPopup)toolsMenuBar.Controls.Add(MsoControlType.msoControlPopup, missing, missing, 2, true);
						popup.Caption = WEBTOOLSMENU ; 
						webtoolsMenuBar = popup.CommandBar ; 
						
						// Context menus for project items, multi-item selections, folders,
						// projects and project nodes, looked up by name.
						CommandBar itemMenuBar = ((_CommandBars)applicationObject.CommandBars)["Item"] ; 
						CommandBar crossprojectitemMenuBar = ((_CommandBars)applicationObject.CommandBars)["Cross Project Multi Item"] ; 
						CommandBar folderMenuBar = ((_CommandBars)applicationObject.CommandBars)["Folder"] ; 
						CommandBar projectMenuBar = ((_CommandBars)applicationObject.CommandBars)["Project"] ; 
						CommandBar projectnodeMenuBar = ((_CommandBars)applicationObject.CommandBars)["Project Node"] ; 

						CommandHelper.AddCommand(applicationObject, addInInstance, FILEBYTYPE_NAME, 2, FILEBYTYPE_CAPTION,  
							"Lists all used file types of the current project.", "", new CommandBar[] { diffMenuBar, webtoolsMenuBar }) ;
							
						CommandHelper.AddCommand(applicationObject, addInInstance, OLDEST_NAME, 2, OLDEST_CAPTION,  
							"List the oldest 50 files.", "", new CommandBar[] { diffMenuBar, webtoolsMenuBar }) ;

						CommandHelper.AddCommand(applicationObject, addInInstance, NEWEST_NAME, 2, NEWEST_CAPTION,  
							"List the 50 recently changed files.", "", new CommandBar[] { diffMenuBar, webtoolsMenuBar }) ;

						// The command object returned here is reused to add its button to the item
						// context menus at the given positions.
						diffCommand = CommandHelper.AddCommand(applicationObject, addInInstance, FILEDIFF_NAME, 3, FILEDIFF_CAPTION,  
							"Report the file differences.", "", new CommandBar[] { diffMenuBar, filediffMenuBar }) ;
						diffCommand.AddControl(itemMenuBar, 3) ;
						diffCommand.AddControl(crossprojectitemMenuBar, 1) ;
						
						diffCommand = CommandHelper.AddCommand(applicationObject, addInInstance, MAKEPATCH_NAME, 7, MAKEPATCH_CAPTION,  
							"Report the file differences in unified patch format.", "", new CommandBar[] { diffMenuBar, filediffMenuBar }) ;
						diffCommand.AddControl(itemMenuBar, 4) ;

						diffCommand = CommandHelper.AddCommand(applicationObject, addInInstance, FOLDERDIFF_NAME, 3, FOLDERDIFF_CAPTION,  
							"Report the differences of 2 folders.", "", new CommandBar[] { diffMenuBar, filediffMenuBar }) ;
						diffCommand.AddControl(folderMenuBar, 2) ;

						// Explore is given no menu-bar buttons, only context-menu entries on
						// folders, projects and project nodes.
						diffCommand = CommandHelper.AddCommand(applicationObject, addInInstance, EXPLORE_NAME, 4, EXPLORE_CAPTION,  
							"Open this folder in the standard windows Explorer.", "", new CommandBar[0]) ;
						diffCommand.AddControl(folderMenuBar, 3) ;
						diffCommand.AddControl(projectMenuBar, 10) ;
						diffCommand.AddControl(projectnodeMenuBar, 11) ;

						diffCommand = CommandHelper.AddCommand(applicationObject, addInInstance, XSLT_NAME, 5, XSLT_CAPTION,  
							"Transform a file using this xslt.", "", new CommandBar[] { diffMenuBar, webtoolsMenuBar }) ;
						diffCommand.AddControl(itemMenuBar, 5) ;
						
						diffCommand = CommandHelper.AddCommand(applicationObject, addInInstance, BACKUP_NAME, 6, BACKUP_CAPTION,  
							"Copy this file over to the backup folder.", "", new CommandBar[0]) ;
						diffCommand.AddControl(itemMenuBar, 6) ;

						// Option is registered with no buttons at all, so it can only be run by
						// name.
						diffCommand = CommandHelper.AddCommand(applicationObject, addInInstance, OPTION_NAME, 6, OPTION_CAPTION,  
							"Report or Set Options.", "", new CommandBar[0]) ;
					}
					catch(System.Exception e)
					{
						Debug.WriteLine(e.Message, "OnConnection Exception");
					}
					
					isConnected = true ;
				}
		}
		
		/// <summary>Implements the OnDisconnection method of the IDTExtensibility2 interface. Receives notification that the Add-in is being unloaded.</summary>
		/// <param term='disconnectMode'>Describes how the Add-in is being unloaded.</param>
		/// <param term='custom'>Array of parameters that are host application specific.</param>
		/// <seealso class='IDTExtensibility2' />
		public void OnDisconnection(Extensibility.ext_DisconnectMode disconnectMode, ref Array custom)
		{
			Debug.Write(disconnectMode.ToString() + "\n", "OnDisconnection");
			// Removes the temp file created in the constructor; the checks skip a missing or empty
			// path.
			if (tempFileName != null && tempFileName.Length > 0 && File.Exists(tempFileName))
				File.Delete(tempFileName) ; 
				
			isConnected = false ;
		}
		
		/// <summary>Implements the OnAddInsUpdate method of the IDTExtensibility2 interface. Receives notification when the collection of Add-ins has changed.</summary>
		/// <param term='custom'>Array of parameters that are host application specific.</param>
		/// <seealso class='IDTExtensibility2' />		
		public void OnAddInsUpdate(ref Array custom)
		{
			Debug.WriteLine("called.", "OnAddInsUpdate") ;
			// Rebuilds the tool window only while connected.
			if (isConnected == true)
				CreateToolWindow() ;
		}
		


		private void SolutionEvents_Opened()
		{
      		// Loads the options whenever a solution is opened.
      		Options.LoadOptions(applicationObject) ; 
		}

		private void SolutionEvents_QueryCloseSolution(ref bool fCancel)
		{
			// Saves the options before the solution closes; fCancel is always set to false, so
			// closing is never blocked.
			Options.SaveOptions(applicationObject) ; 
			fCancel = false ;
		}

		/// <summary>Implements the OnBeginShutdown method of the IDTExtensibility2 interface. Receives notification that the host application is being unloaded.</summary>
		/// <param term='custom'>Array of parameters that are host application specific.</param>
		public void OnBeginShutdown(ref Array custom)
		{
			// Hides the tool window, then closes it without saving.
			windowToolWindow.Visible = false ;
			windowToolWindow.Close(vsSaveChanges.vsSaveChangesNo);
		}

		/// <summary>Implements the QueryStatus method of the IDTCommandTarget interface. This is called when the command's availability is updated.</summary>
		/// <param term='commandName'>The name of the command to determine state for.</param>
		/// <param term='neededText'>Text that is needed for the command.</param>
		/// <param term='status'>The state of the command in the user interface.</param>
		/// <param term='commandText'>Text requested by the neededText parameter.</param>
		/// <seealso class='Exec' />
		public void QueryStatus(string commandName, vsCommandStatusTextWanted neededText, ref vsCommandStatus status, ref object commandText)
		{
			// Status is set only for the plain status query; requests for command text leave it
			// untouched.
			if(neededText == vsCommandStatusTextWanted.vsCommandStatusTextWantedNone)
			{
				// Each of the ten registered commands is reported as supported and enabled, and
				// any other name is left unchanged.
				if (commandName == COMMANDBARNAME + "."+FILEBYTYPE_NAME)
				{
					status = vsCommandStatus.vsCommandStatusSupported | vsCommandStatus.vsCommandStatusEnabled; 
				}
				else if (commandName == COMMANDBARNAME + "."+OLDEST_NAME)
				{
					status = vsCommandStatus.vsCommandStatusSupported | vsCommandStatus.vsCommandStatusEnabled; 
				}
				else if (commandName == COMMANDBARNAME + "."+NEWEST_NAME)
				{
					status = vsCommandStatus.vsCommandStatusSupported | vsCommandStatus.vsCommandStatusEnabled; 
				}
				else if (commandName == COMMANDBARNAME + "."+FILEDIFF_NAME)
				{
					status = vsCommandStatus.vsCommandStatusSupported | vsCommandStatus.vsCommandStatusEnabled; 
				}
				else if (commandName == COMMANDBARNAME + "."+MAKEPATCH_NAME)
				{
					status = vsCommandStatus.vsCommandStatusSupported | vsCommandStatus.vsCommandStatusEnabled; 
				}
				else if (commandName == COMMANDBARNAME + "."+XSLT_NAME)
				{
					status = vsCommandStatus.vsCommandStatusSupported | vsCommandStatus.vsCommandStatusEnabled; 
				}
				else if (commandName == COMMANDBARNAME + "."+FOLDERDIFF_NAME)
				{
					status = vsCommandStatus.vsCommandStatusSupported | vsCommandStatus.vsCommandStatusEnabled; 
				}
				else if (commandName == COMMANDBARNAME + "."+EXPLORE_NAME)
				{
					status = vsCommandStatus.vsCommandStatusSupported | vsCommandStatus.vsCommandStatusEnabled; 
				}
				else if (commandName == COMMANDBARNAME + "."+BACKUP_NAME)
				{
					status = vsCommandStatus.vsCommandStatusSupported | vsCommandStatus.vsCommandStatusEnabled; 
				}
				else if (commandName == COMMANDBARNAME + "."+OPTION_NAME)
				{
					status = vsCommandStatus.vsCommandStatusSupported | vsCommandStatus.vsCommandStatusEnabled; 
				}
			}
		}

		/// <summary>Implements the Exec method of the IDTCommandTarget interface. This is called when the command is invoked.</summary>
		/// <param term='commandName'>The name of the command to execute.</param>
		/// <param term='executeOption'>Describes how the command should be run.</param>
		/// <param term='varIn'>Parameters passed from the caller to the command handler.</param>
		/// <param term='varOut'>Parameters passed from the command handler to the caller.</param>
		/// <param term='handled'>Informs the caller if the command was handled or not.</param>
		/// <seealso class='Exec' />
		public void Exec(string commandName, vsCommandExecOption executeOption,  ref object varIn, ref object varOut, ref bool handled)
		{
			// Set back to true at the end whenever the guard below passes, even if the command
			// failed or was cancelled.
			handled = false;

			StringBuilder output = null ;
			StringWriter html = null ;
			Report report = null ;
			int numArgs = 0 ; 
			string[] args = null ; 
			int argc = 0 ;
			
			// Only default execution is handled, and only after the host and the browser both
			// exist.
			if(executeOption == vsCommandExecOption.vsCommandExecOptionDoDefault && applicationObject != null && Browser != null)
			{
				Debug.Write(commandName + "\n", "Exec") ;
				try
				{
					
					// Most commands only choose a Report subclass here; the shared code below
					// gathers arguments and renders it.
					if (commandName == "WebReports."+FILEBYTYPE_NAME)
					{
						report = new ReportFileTypes() ;
					}
					else if (commandName == "WebReports."+NEWEST_NAME)
					{
						report = new ReportNewest() ;
					}
					else if (commandName == "WebReports."+OLDEST_NAME)
					{
						report = new ReportOldest() ;
					}
					else if (commandName == "WebReports."+FILEDIFF_NAME)
					{
						report = new ReportDiffFiles() ;
					}
					else if (commandName == "WebReports."+MAKEPATCH_NAME)
					{
						report = new MakePatchFile() ;
					}
					else if (commandName == "WebReports."+FOLDERDIFF_NAME)
					{
						report = new ReportDiffFolder() ;
					}
					else if (commandName == "WebReports."+XSLT_NAME)
					{
						report = new ReportXSLT() ;
					}
					else if (commandName == "WebReports."+EXPLORE_NAME)
					{
						// Uses the first selected item's file; when the selection is a project
						// rather than an item, the folder of the project file is used instead.
						ProjectItem selitem = applicationObject.SelectedItems.Item(1).ProjectItem;
						string strDir ;
						if (selitem != null)
							strDir = selitem.get_FileNames(0) ;
						else
						{
							Project selproject = applicationObject.SelectedItems.Item(1).Project ;
							strDir = selproject.FullName ; 
							strDir = strDir.Substring(0, strDir.LastIndexOf(Path.DirectorySeparatorChar)) ;
						}
						openExplorer(strDir) ;
					}
					else if (commandName == "WebReports."+BACKUP_NAME)
					{
						report = new BackupFile() ;
					}
					else if (commandName == "WebReports."+OPTION_NAME)
					{
						report = new Options() ;
					}
					
					
					// Explore leaves report null, so it skips argument handling and rendering.
					if (report != null)
					{
						numArgs = report.Arguments ; 
						StringCollection cArgs = new StringCollection() ;
						
						if (varIn != null)
						{
							// Matches one argument per match: a single-quoted string, a
							// double-quoted string or a run of non-blank characters, followed by
							// any blanks.
							Match match = Regex.Match((string) varIn, "(('[^']*')|(\"[^\"]*\")|([^ ]+))\\s*") ;
							string s ;
							// varIn may contain quoted strings separated by blank...
							while(match.Success)
							{
								// Quotes are stripped, so "'C:\a b.txt' c.txt" yields the two
								// arguments "C:\a b.txt" and "c.txt".
								s = match.Groups[1].Value;
								if (s[0] == '\'' || s[0] == '"')
									s = s.Substring(1, s.Length - 2) ;
								cArgs.Add(s) ;
								match = match.NextMatch() ;
							}
						}
						
						// Missing arguments are filled in order: the report's default, the first
						// and then the second selected item, then the report's automatic choice,
						// each adding at most one.
						if (cArgs.Count < numArgs)
						{
							string arg = report.DefaultArgument(applicationObject) ;
							if (arg != null && arg.Length > 0)
								cArgs.Add(arg) ;
						}
						
						// For a report needing two arguments with two files selected and no input,
						// the two selected file names become the arguments.
						if (cArgs.Count < numArgs && applicationObject.SelectedItems.Count > 0)
						{
							cArgs.Add(GetSelFileName(applicationObject.SelectedItems.Item(1))) ; 
						}
						
						if (cArgs.Count < numArgs && applicationObject.SelectedItems.Count > 1)
						{
							cArgs.Add(GetSelFileName(applicationObject.SelectedItems.Item(2))) ; 
						}
						
						if (cArgs.Count < numArgs)
						{
							string arg = report.AutoArgument(applicationObject, cArgs) ;
							if (arg != null && arg.Length > 0)
								cArgs.Add(arg) ;
						}
						
						// Ask for folder or file
						if (report.FolderParameter == true)
						{
							// Any arguments still missing are asked for one at a time in a dialog;
							// cancelling a dialog returns with nothing rendered.
							while(cArgs.Count < numArgs)
							{
								FolderBrowserDialog dlg = new FolderBrowserDialog() ;
								// The count in the prompt is the next position, e.g. "Select the
								// 2. folder parameter" once one argument is known.
								dlg.Description = String.Format("Select the {0}. folder parameter", cArgs.Count+1) ;
								if (argc > 0)
									dlg.SelectedPath = args[0] ;
								if (dlg.ShowDialog() == DialogResult.OK)
									cArgs.Add(dlg.SelectedPath) ;
								else
									return;
							}
						}
						else
						{
							while(cArgs.Count < numArgs)
							{
								OpenFileDialog dlg = new OpenFileDialog() ;
								if (argc > 0)
									dlg.InitialDirectory = args[0] ;
								dlg.Filter = "All Files (*.*)|*.*" ;
								dlg.RestoreDirectory = true ;
								dlg.Title = String.Format("Select the {0}. file", cArgs.Count+1) ;
								if (dlg.ShowDialog() == DialogResult.OK)
									cArgs.Add(dlg.FileName) ;
								else
									return;
							}
						}

						args = new string[cArgs.Count] ;
						cArgs.CopyTo(args, 0) ;
						
						// Rebuilds the command line with every argument in single quotes, e.g.
						// "WebReports.Diff 'a.cs' 'b.cs'".
						string currentCommand = commandName ;
						foreach(string s in args)
							currentCommand = currentCommand + " '" + s + "'" ;
						
						// Opens the Command Window so its text can be compared with the command
						// line built above.
						applicationObject.ExecuteCommand("View.CommandWindow", String.Empty) ;
						
						Window cmdWindow = applicationObject.Windows.Item(EnvDTE.Constants.vsWindowKindCommandWindow) ;	
						CommandWindow cmdWnd = (CommandWindow) cmdWindow.Object ;
						TextDocument textDoc = cmdWnd.TextDocument;
						// Reads the whole Command Window text and keeps its last typed line: a
						// trailing bare ">" prompt is skipped and a leading ">" is removed.
						string lastLine = textDoc.StartPoint.CreateEditPoint().GetText(textDoc.EndPoint) ;
						lastLine = lastLine.Replace("\r","") ;
						string[] lines = lastLine.Split('\n') ;
						if (lines.Length > 1 && lines[lines.Length-1] == ">" )
							lastLine = lines[lines.Length-2] ;
						else if (lines.Length > 0)
							lastLine = lines[lines.Length-1] ;
						else
							lastLine = String.Empty ;

						if (lastLine.StartsWith(">"))
							lastLine = lastLine.Substring(1) ;
							
						// The comparison ignores case and quote characters, so 'a.cs' and "A.cs"
						// count as equal.
						if (currentCommand.ToLower().Replace("'", String.Empty).Replace("\"", String.Empty) == lastLine.ToLower().Replace("'", String.Empty).Replace("\"", String.Empty))
						{
							// The last line matches, so this call is the one typed in the Command
							// Window and the report is rendered.
							LastCommand = currentCommand.ToLower() ;
						}
						else
						{
							// A different command is sent to the Command Window with SendInput and
							// this call returns, so rendering happens only when the Command Window
							// runs it; a repeat of LastCommand renders here instead.
							if (currentCommand.ToLower().Replace("'", String.Empty).Replace("\"", String.Empty) != LastCommand.ToLower().Replace("'", String.Empty).Replace("\"", String.Empty))
							{
								LastCommand = currentCommand.ToLower() ;
								cmdWnd.SendInput(currentCommand, true) ;
								return ; 
							}
						}

						
						// If we have no output html, don't show tool window
						//
						if (report.HasHTMLOutput == true)
							windowToolWindow.Visible = true ;
						
						output = new StringBuilder();
						html   = new StringWriter(output);

						// Adds LastCommand to the history unless it already sits on top, so
						// reloading does not stack duplicates.
						if (CommandStack.Count == 0 || CommandStack[CommandStack.Count-1] != LastCommand)
							CommandStack.Add(LastCommand) ;
						
						// Reports without HTML output get a null writer, and their errors appear
						// in a message box.
						if (report.HasHTMLOutput == false)
						{
							try
							{
								report.Render(applicationObject, null, args);
							}
							catch(System.Exception e)
							{
								MessageBox.Show(e.Message+"\n"+e.StackTrace, COMMANDBARNAME) ;
							}
						}
						else
						{
							try
							{
								// A failing HTML report still produces a page: its exception type,
								// message and any help link are written as HTML.
								report.Render(applicationObject, html, args);
							}
							catch(System.Exception e)
							{
								html.WriteLine("<html><body style='FONT-FAMILY: Arial,Verdana; FONT-SIZE: 9pt;'>") ;
								html.WriteLine("<h3>{0} occured</h3>", e.GetType().Name) ;
								html.WriteLine("<p>{0}", e.Message) ;
								if (e.HelpLink != null)
									 html.WriteLine("<br><br><a href='{0}'>Goto Error</a>", e.HelpLink) ;
								html.WriteLine("</p>");
								html.WriteLine("</body></html>") ;
							}
						}
   					}
				}
				catch(System.ArgumentException e)
				{
					// ArgumentException, including errors from the argument steps above, is shown
					// in a message box; any other exception is caught and dropped.
					MessageBox.Show(e.Message+"\n"+e.StackTrace, COMMANDBARNAME) ;
					
				}
				catch(System.Exception e)
				{
					e = e; 
				}

				// Only HTML reports create the writer, so only they replace the browser page.
				if (html != null)
				{
					html.Close() ;
					html = null ;
					// "[ROOT]" in the report HTML becomes the add-in folder, so pages can refer to
					// files installed next to the assembly.
					output.Replace("[ROOT]", rootPath) ; 
					IHTMLDocument2 doc2 = (IHTMLDocument2) Browser.Document ;   
					// Writing and closing an empty document first clears the old page before the
					// new HTML is written.
					doc2.write("");
					doc2.close() ; 
					doc2.write(output.ToString());
					doc2.close() ;
					// Restores the scroll offset saved by back, reload or copy, then clears it so
					// the next new report starts at the top.
					if (BrowserScrollTop > 0)
					{
						IHTMLElement2  ele = (IHTMLElement2) ((IHTMLDocument3) Browser.Document).documentElement ;
						ele.scrollTop = BrowserScrollTop ;
						BrowserScrollTop = 0 ; 
					}
				}
				handled = true;
			}
		}

		/// <summary>
		/// Returns null for a null selection; otherwise the project item's file name.
		/// </summary>
		private string GetSelFileName(SelectedItem sel)
		{
			string fname = null ;
			if (sel != null)
			{
				// For a containing project of that kind, file name index 1 is used instead of 0.
				if (sel.ProjectItem.ContainingProject.Kind == "{66A2671D-8FB5-11D2-AA7E-00C04F688DDE}")
					fname = sel.ProjectItem.get_FileNames(1) ; 
				else
					fname = sel.ProjectItem.get_FileNames(0) ;
			}
			return fname ; 
		}
		
		/// <summary>
		/// Handles browser navigation, turning "dte:" links in report pages into actions in the
		/// host.
		/// </summary>
		private void BrowserBeforeNavigate2(object pDisp, ref object URL, ref object Flags, ref object TargetFrameName, ref object PostData, ref object Headers, ref bool Cancel) 
		{
			if (URL != null)
			{
				// The whole URL is lowercased before decoding, so command names and argument
				// values arrive in lowercase.
				string url = URL.ToString().ToLower() ;
				url = HttpUtility.UrlDecode(url) ;
				
				Debug.Write(url + "\n", "OnBeforeNav") ;
				
				if (url.ToLower().StartsWith("res://"))
				{
					Debug.Write("OUPS!!!!\n", "OnBeforeNav") ;
					url = "dte:reload" ;
					Cancel = true ;
				}
				else
				{
					// A blank page is treated as a reload of the current command.
					if (url.ToLower() == "about:blank") 
						url = "dte:reload" ;

					
					if (!url.ToLower().StartsWith("dte:"))
					{
						MessageBox.Show("catch:<"+url+">", "OnBeforeNavigate2") ;
					}
					else
					{
						Cancel = true ;
						
						StringDictionary args = new StringDictionary() ;
						// Splits "dte:file?file=a.cs&line=12" into the command "dte:file" and the
						// arguments file=a.cs and line=12, each value URL-decoded again.
						int i = url.IndexOf('?') ;
						string cmd ; 
						if (i < 0)
							cmd = url ;
						else
						{
							cmd = url.Substring(0, i) ;
							string[] ps = url.Substring(i+1).Split(new char[]{'&'}) ;
							foreach (string p in ps)
							{
								string[] pt = p.Split('=') ;
								args.Add(pt[0].ToLower(), HttpUtility.UrlDecode(pt[1])) ; 
							}
						}
						
						if (cmd == "dte:file")
						{
							string fileName = args["file"] ;
							// Opens the file; an optional line moves the caret there, and a "pos"
							// value also sets the offset within that line.
							Window window = applicationObject.ItemOperations.OpenFile(fileName, null) ;
							if (args["line"] != null)
							{
								TextSelection textSel = (TextSelection) window.Document.Selection ; 
								int line = Int32.Parse(args["line"]);
								if (args["pos"] == null)
									textSel.GotoLine(line, false) ; 
								else
								{
									int pos  = Int32.Parse(args["pos"]) ;
									textSel.MoveToLineAndOffset( line, pos, false) ;
								}
								
							}
						}
						else if (cmd == "dte:folder")
						{
							this.openExplorer(args["folder"]) ;
						}
						else if (cmd == "dte:back")
						{
							// Saves the scroll offset, then re-runs the previous history entry and
							// drops the current one; with fewer than two entries nothing happens.
							IHTMLElement2  ele = (IHTMLElement2) ((IHTMLDocument3) Browser.Document).documentElement ;
							BrowserScrollTop = ele.scrollTop ;
							i = this.CommandStack.Count  ;
							if (i > 1)
							{
								LastCommand = this.CommandStack[i-2] ; 
								this.CommandStack.RemoveAt(i-1) ; 
								// Splits at the first blank, e.g. "webreports.diff 'a' 'b'" runs
								// "webreports.diff" with arguments "'a' 'b'".
								i = LastCommand.IndexOf(' ') ;
								if (i > 0)
									applicationObject.ExecuteCommand(LastCommand.Substring(0, i) , LastCommand.Substring(i+1) ) ;
								else
									applicationObject.ExecuteCommand(LastCommand , String.Empty ) ;
							}
						}
						else if (cmd == "dte:reload")
						{
							// Re-runs the command on top of the history without removing it,
							// keeping the scroll position.
							IHTMLElement2  ele = (IHTMLElement2) ((IHTMLDocument3) Browser.Document).documentElement ;
							BrowserScrollTop = ele.scrollTop ;
							i = this.CommandStack.Count  ;
							if (i >= 1)
							{
								LastCommand = this.CommandStack[i-1] ; 
								i = LastCommand.IndexOf(' ') ;
								if (i > 0)
									applicationObject.ExecuteCommand(LastCommand.Substring(0, i) , LastCommand.Substring(i+1) ) ;
								else
									applicationObject.ExecuteCommand(LastCommand , String.Empty ) ;
							}
						}
						else if (cmd == "dte:diff")
						{
							string docOld = args["old"] ;
							string docNew = args["new"] ;
							// The new document comes first, so old=x.cs and new=y.cs produce
							// "'y.cs' 'x.cs'"; Exec is called directly rather than through the
							// host.
							object commandArgs = "'" + docNew + "' '" + docOld + "'" ;
							bool handled = false ;
							Exec("WebReports."+FILEDIFF_NAME, vsCommandExecOption.vsCommandExecOptionDoDefault, ref commandArgs, ref nullObj, ref handled) ;
						}
						else if (cmd == "dte:difffolder")
						{
							string docOld = args["old"] ;
							string docNew = args["new"] ;
							object commandArgs = "'" + docNew + "' '" + docOld + "'" ;
							bool handled = false ;
							Exec("WebReports."+FOLDERDIFF_NAME, vsCommandExecOption.vsCommandExecOptionDoDefault, ref commandArgs, ref nullObj, ref handled) ;
						}
						else if (cmd == "dte:transform")
						{
							string xml = args["xml"] ;
							string xslt = args["xslt"] ;
							string html = args["html"] ;
							// Produces "'t.xslt' 'd.xml' html" when html=true and "'t.xslt'
							// 'd.xml' " otherwise.
							string commandArgs = string.Format("'{0}' '{1}' {2}", xslt, xml, (html == null || html.ToLower() != "true" ) ? String.Empty : "html") ;
							applicationObject.ExecuteCommand("WebReports."+XSLT_NAME, commandArgs) ;					
						}
						else if (cmd == "dte:copy")
						{
							IHTMLElement2  ele = (IHTMLElement2) ((IHTMLDocument3) Browser.Document).documentElement ;
							BrowserScrollTop = ele.scrollTop ;
							string src = args["src"] ;
							string dest = args["dest"] ;
							// The destination is deleted first and then overwritten by the source,
							// after which the current report is re-run to show the result.
							ShellLib.ShellFileOperation.DeleteFile(dest) ;
							File.Copy(src, dest, true) ;
							
							i = this.CommandStack.Count  ;
							if (i >= 1)
							{
								LastCommand = this.CommandStack[i-1] ; 
								i = LastCommand.IndexOf(' ') ;
								if (i > 0)
									applicationObject.ExecuteCommand(LastCommand.Substring(0, i) , LastCommand.Substring(i+1) ) ;
								else
									applicationObject.ExecuteCommand(LastCommand , String.Empty ) ;
							}
						}
						else if (cmd == "dte:backup")
						{
							// Runs the Backup command with the file name quoted as its single
							// argument.
							applicationObject.ExecuteCommand("WebReports."+BACKUP_NAME, "'" + args["file"] + "'" ) ;
						}
						else
						{
							MessageBox.Show("catch:<"+url+">", "OnBeforeNavigate2") ;
						}
					}
				}
			}
		}

		/// <summary>
		/// Starting a folder path with shell execute opens it with the shell's default handler;
		/// ErrorDialog lets the shell report a failure to start.
		/// </summary>
		private void openExplorer(string folderName)
		{
			System.Diagnostics.Process process = new System.Diagnostics.Process() ;
			process.StartInfo.FileName = folderName  ;
			process.StartInfo.UseShellExecute = true ; 
			process.StartInfo.ErrorDialog = true ; 
			process.Start() ;
		}

	}
}
