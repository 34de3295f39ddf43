// Stand-in for SHDocVw, the IE web browser control hosted in the tool window.
using System;
using mshtml;

namespace SHDocVw
{
	public delegate void DWebBrowserEvents2_BeforeNavigate2EventHandler(object pDisp, ref object URL, ref object Flags, ref object TargetFrameName, ref object PostData, ref object Headers, ref bool Cancel) ;

	public class WebBrowser
	{
		public object Document = new HTMLDocument() ;

		public event DWebBrowserEvents2_BeforeNavigate2EventHandler BeforeNavigate2 ;

		public void Navigate(string URL, ref object Flags, ref object TargetFrameName, ref object PostData, ref object Headers)
		{
			object url = URL ;
			bool cancel = false ;
			if (BeforeNavigate2 != null)
				BeforeNavigate2(this, ref url, ref Flags, ref TargetFrameName, ref PostData, ref Headers, ref cancel) ;
			// Unlike the real control, no URL is loaded; Document is only replaced.
			if (cancel == false)
				Document = new HTMLDocument() ;
		}
	}
}
