/*
 * Creates the add-in's tool window, which hosts a web browser control. It then hooks the browser's
 * BeforeNavigate2 event and the solution's Opened and QueryCloseSolution events to the class's
 * handlers.
 */
using System;
using System.Diagnostics;
using EnvDTE;
using SHDocVw;

namespace WebReports
{
	public partial class DTEConnect
	{
		private SolutionEvents solutionEvents ;

		/// <summary>Implements the OnStartupComplete method of the IDTExtensibility2 interface. Receives notification that the host application has completed loading.</summary>
		public void OnStartupComplete(ref Array custom)
		{
			Debug.WriteLine("called.", "OnStartupComplete") ;
		}

		private void CreateToolWindow()
		{
			// Later calls return at once, so the window is made only once and each handler is
			// attached only once.
			if (windowToolWindow != null)
				return ;
			object browser = null ;
			windowToolWindow = applicationObject.Windows.CreateToolWindow(addInInstance, "Shell.Explorer.2", COMMANDBARNAME, "{4A8E6B3D-63E8-4C1E-9B5E-0D2D0E5C6F71}", ref browser) ;
			// The created control comes back through the ref argument, not through the returned
			// window.
			Browser = (SHDocVw.WebBrowser) browser ;
			Browser.BeforeNavigate2 += new DWebBrowserEvents2_BeforeNavigate2EventHandler(BrowserBeforeNavigate2) ;
			// This is kept in a field because an EnvDTE events object held only in a local can be
			// collected by the garbage collector, and its handlers then stop firing.
			solutionEvents = applicationObject.Events.SolutionEvents ;
			solutionEvents.Opened += new _dispSolutionEvents_OpenedEventHandler(SolutionEvents_Opened) ;
			solutionEvents.QueryCloseSolution += new _dispSolutionEvents_QueryCloseSolutionEventHandler(SolutionEvents_QueryCloseSolution) ;
		}
	}
}
